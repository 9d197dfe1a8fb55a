/*
 * A dialog that either proposes a run of new bit variables or renames and re-comments one existing
 * bit variable. The caller sets Action, and optionally HelpContextId and VariableNameValidator,
 * then calls SetFormData, shows the form and, after an OK result, reads the outcome from
 * GetFormData. SetFormData fills and locks the fields, and BtnOkOnClick turns them into
 * BitVariableInfo entries in the shared _bitVariables list. F1 and the Help button both raise
 * HelpRequestEvent with HelpContextId.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using MELSALIO.FXM.VariableEditor.DataModel;

#endregion

namespace MELSALIO.FXM.VariableEditor.UI
{

    public class BitPopupForm : Form
    {
        public event Delegates.OnlineHelpRequestHandler HelpRequestEvent;

        #region Variables

        /// <summary>
        /// Result list handed out by GetFormData; each SetFormData clears it and only an accepted
        /// OK fills it.
        /// </summary>
        private readonly List<BitVariableInfo> _bitVariables;
        /// <summary>
        /// The entry passed to SetFormData; its Position is the starting bit in Add mode, and it is
        /// edited in place in Modify mode.
        /// </summary>
        private BitVariableInfo _originalBitVariable;
        private readonly INlsProvider _nlsProvider;
        private System.ComponentModel.IContainer components;


        #endregion

        #region properties
        /// <summary>
        /// Must be set before SetFormData, whose switch reads it; OK also branches on it and treats
        /// anything other than Add as an edit.
        /// </summary>
        public ActionIds Action { get; set; }

        public string HelpContextId { get; set; }
        public IVariableNameValidator VariableNameValidator { get; set; }

        /// <summary>
        /// Sealed so that the assignments in InitializeComponent and SetFormData cannot run a
        /// subclass override.
        /// </summary>
        public sealed override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        #endregion properties
        #region Constructors
        public BitPopupForm(INlsProvider nlsProvider)
        {
            InitializeComponent();
            btnCancel.Click += BtnCancelOnClick;
            btnOK.Click += BtnOkOnClick;
            btnHelp.Click += BtnHelpOnClick;
            _bitVariables = new List<BitVariableInfo>();
            _nlsProvider = nlsProvider;
            labelOffset.Text= nlsProvider.GetNlsString( "VARIABLE_EDITOR_LABEL_START_OFFSET" );
            labelPosition.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_POSITION");
            labelSize.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_SIZE_Bit");
            labelName.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_NAME");
            labelComment.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_COMMENT");
            btnOK.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_OK");
            btnHelp.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_HELP");
            btnCancel.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_CANCEL");
        }
        #endregion Constructors
        /// <summary>
        /// size is the number of bits to add and is shown only in Add mode; rootName seeds the
        /// proposed name.
        /// </summary>
        public void SetFormData(BitVariableInfo bitVariableInfo, uint size, string rootName, VariablePageType pageType)
        {

            _bitVariables.Clear();
            _originalBitVariable = bitVariableInfo;

            textOffset.Text = bitVariableInfo.Offset.ToString( CultureInfo.InvariantCulture );
            textPosition.Text = bitVariableInfo.Position.ToString( CultureInfo.InvariantCulture );
            textSize.Text = size.ToString( CultureInfo.InvariantCulture );
            textComment.Text = bitVariableInfo.Comment;

            // Input pages, byte or bit, use "I" in the proposed name and every other page type
            // uses "Q".
            var areaLetter = ((pageType == VariablePageType.Input) || (pageType == VariablePageType.InputBit)) ? "I" : "Q";

            // Add and Modify both lock the offset and size fields; any other Action value leaves
            // the controls and title untouched.
            switch (Action)
            {
                case ActionIds.Add:
                {
                    textOffset.Enabled = false;
                    textSize.Enabled = false;
                    textSize.Visible = true;
                    labelSize.Visible = true;
                    textPosition.Enabled = false;
                    // For example, rootName "Out" on an output page gives "Out_QX", and OK then
                    // appends each bit's absolute number.
                    textName.Text = rootName + "_" + areaLetter + "X";
                    Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_FORM_TITLE_BIT_POPUP_ADD");
                    break;
                }
                case ActionIds.Modify:
                {
                    textOffset.Enabled = false;
                    textSize.Enabled = false;
                    textSize.Visible = false;
                    labelSize.Visible = false;
                    textName.Text = bitVariableInfo.Name;
                    Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_FORM_TITLE_BIT_POPUP_Edit");
                    break;
                }
            }
        }


        /// <summary>
        /// Returns the live list, not a copy; it is empty after Cancel or a refused OK, and the
        /// next SetFormData clears it.
        /// </summary>
        public List<BitVariableInfo> GetFormData()
        {
            return _bitVariables;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F1)
            {
                var handler = HelpRequestEvent;
                if (handler != null)
                    handler(this, new VariableHelpRequestEventArgs(HelpContextId));
                // F1 is consumed even with no subscriber, so the key goes no further; the sender
                // here is the form, whereas the Help button passes itself.
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void BtnHelpOnClick(object sender, EventArgs e)
        {
            HelpRequestEvent?.Invoke(sender, new VariableHelpRequestEventArgs(HelpContextId));
        }

        #region Event Handlers - Button
        private void BtnOkOnClick(object sender, EventArgs eventArgs)
        {
            // An empty name, or one the host's validator refuses, leaves the dialog open with no
            // result and nothing added.
            if (textName.Text == "")
                return;
            if (VariableNameValidator != null && !VariableNameValidator.IsNameValid(textName.Text))
                return;
            if (Action == ActionIds.Add)
            {
                // textSize is parsed again on each pass; it is disabled in Add mode, so it still
                // holds the value SetFormData wrote.
                for (uint i = 0; i < uint.Parse(textSize.Text); i++)
                {
                    // Bits run on from the original Position and carry into the following bytes:
                    // with offset 10, position 6 and size 4 the bits are (10,6), (10,7), (11,0),
                    // (11,1), with name suffixes 86, 87, 88 and 89.
                    uint offset = uint.Parse(textOffset.Text) + (_originalBitVariable.Position + i) / 8;
                    uint position = (_originalBitVariable.Position + i) % 8;
                    _bitVariables.Add(new BitVariableInfo
                        {
                            Type = VarTypes.BIT,
                            Offset = offset,
                            Position = position,
                            Name = textName.Text + (offset * 8 + position).ToString( CultureInfo.InvariantCulture ),
                            Comment = textComment.Text
                        });
                }
            }
            else
            {
                // Modify changes the caller's own object and returns that same instance as the
                // single result.
                _originalBitVariable.Name = textName.Text;
                _originalBitVariable.Comment = textComment.Text;
                _bitVariables.Add(_originalBitVariable);
            }
            // Setting DialogResult closes a modally shown dialog; the result list is already
            // complete at this point.
            DialogResult = DialogResult.OK;
        }

        private void BtnCancelOnClick(object sender, EventArgs eventArgs)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion Event Handlers - Button

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                // components owns errorProvider1, which InitializeComponent creates with it.
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.textComment = new System.Windows.Forms.TextBox();
            this.labelComment = new System.Windows.Forms.Label();
            this.textName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.textSize = new System.Windows.Forms.TextBox();
            this.labelSize = new System.Windows.Forms.Label();
            this.textPosition = new System.Windows.Forms.TextBox();
            this.labelPosition = new System.Windows.Forms.Label();
            this.textOffset = new System.Windows.Forms.TextBox();
            this.labelOffset = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(253, 273);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 27);
            this.btnOK.TabIndex = 25;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(345, 273);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 27);
            this.btnCancel.TabIndex = 24;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(32, 273);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(75, 27);
            this.btnHelp.TabIndex = 23;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            // 
            // textComment
            // 
            this.textComment.Location = new System.Drawing.Point(118, 219);
            this.textComment.Name = "textComment";
            this.textComment.Size = new System.Drawing.Size(302, 20);
            this.textComment.TabIndex = 22;
            // 
            // labelComment
            // 
            this.labelComment.AutoSize = true;
            this.labelComment.Location = new System.Drawing.Point(29, 219);
            this.labelComment.Name = "labelComment";
            this.labelComment.Size = new System.Drawing.Size(54, 13);
            this.labelComment.TabIndex = 21;
            this.labelComment.Text = "Comment:";
            // 
            // textName
            // 
            this.textName.Location = new System.Drawing.Point(118, 178);
            this.textName.Name = "textName";
            this.textName.Size = new System.Drawing.Size(302, 20);
            this.textName.TabIndex = 20;
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(29, 178);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(38, 13);
            this.labelName.TabIndex = 19;
            this.labelName.Text = "Name:";
            // 
            // textSize
            // 
            this.textSize.Location = new System.Drawing.Point(118, 101);
            this.textSize.Name = "textSize";
            this.textSize.Size = new System.Drawing.Size(100, 20);
            this.textSize.TabIndex = 18;
            // 
            // labelSize
            // 
            this.labelSize.AutoSize = true;
            this.labelSize.Location = new System.Drawing.Point(29, 101);
            this.labelSize.Name = "labelSize";
            this.labelSize.Size = new System.Drawing.Size(51, 13);
            this.labelSize.TabIndex = 17;
            this.labelSize.Text = "Size (Bit):";
            // 
            // textPosition
            // 
            this.textPosition.Location = new System.Drawing.Point(118, 56);
            this.textPosition.Name = "textPosition";
            this.textPosition.Size = new System.Drawing.Size(100, 20);
            this.textPosition.TabIndex = 16;
            // 
            // labelPosition
            // 
            this.labelPosition.AutoSize = true;
            this.labelPosition.Location = new System.Drawing.Point(29, 56);
            this.labelPosition.Name = "labelPosition";
            this.labelPosition.Size = new System.Drawing.Size(85, 13);
            this.labelPosition.TabIndex = 15;
            this.labelPosition.Text = "Position(in Byte):";
            // 
            // textOffset
            // 
            this.textOffset.Location = new System.Drawing.Point(118, 15);
            this.textOffset.Name = "textOffset";
            this.textOffset.Size = new System.Drawing.Size(100, 20);
            this.textOffset.TabIndex = 14;
            // 
            // labelOffset
            // 
            this.labelOffset.AutoSize = true;
            this.labelOffset.Location = new System.Drawing.Point(29, 15);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.Size = new System.Drawing.Size(63, 13);
            this.labelOffset.TabIndex = 13;
            this.labelOffset.Text = "Start Offset:";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // BitPopupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 322);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.textComment);
            this.Controls.Add(this.labelComment);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.textSize);
            this.Controls.Add(this.labelSize);
            this.Controls.Add(this.textPosition);
            this.Controls.Add(this.labelPosition);
            this.Controls.Add(this.textOffset);
            this.Controls.Add(this.labelOffset);
            this.Name = "BitPopupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BitPupupForm";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Button btnOK;
        private Button btnCancel;
        private Button btnHelp;

        private TextBox textComment;
        private Label labelComment;
        private TextBox textName;
        private Label labelName;
        private TextBox textSize;
        private Label labelSize;
        private TextBox textPosition;
        private Label labelPosition;
        private TextBox textOffset;
        private Label labelOffset;
        private ErrorProvider errorProvider1;
    }
}
