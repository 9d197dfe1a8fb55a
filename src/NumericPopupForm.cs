/*
 * Dialog that adds or edits a variable on a byte page. The caller sets Action, calls SetFormData
 * with the variable and the number of selected bytes, shows the dialog and, after OK, reads
 * GetFormData. On OK the name is checked first. In add mode a new variable or array is then built
 * from the chosen type and the selected size, while in edit mode the name and comment are written
 * into the caller's object. F1 and the help button both raise HelpRequestEvent with HelpContextId.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using MELSALIO.FXM.VariableEditor.DataModel;

#endregion

namespace MELSALIO.FXM.VariableEditor.UI
{

    /// <summary>
    /// Dialog that adds a variable or an array over the selected bytes, or edits the name and
    /// comment of one variable.
    /// </summary>
    public class NumericPopupForm : Form
    {
        /// <summary>
        /// Raised by F1 with this form as sender, and by the help button with the button as sender.
        /// </summary>
        public event Delegates.OnlineHelpRequestHandler HelpRequestEvent;

        #region Variables

        /// <summary>
        /// Result list returned by GetFormData. SetFormData clears it, and only a successful OK
        /// adds to it.
        /// </summary>
        private readonly List<VariableInfo> _variables;
        /// <summary>
        /// In add mode this supplies the start offset. In edit mode it is the very object that OK
        /// changes.
        /// </summary>
        private VariableInfo _originalVariable;
        /// <summary>
        /// Number of selected bytes. In add mode OK divides it by the type size.
        /// </summary>
        private uint _size;
        private readonly INlsProvider _nlsProvider;
        private System.ComponentModel.IContainer components;

        #endregion

        #region properties
        /// <summary>
        /// SetFormData acts only on AddItem and EditItem. Any value other than AddItem makes OK
        /// take the edit path.
        /// </summary>
        public ActionIds Action { get; set; }

        public string HelpContextId { get; set; }
        public IVariableNameValidator VariableNameValidator { get; set; }

        /// <summary>
        /// Sealed, so that InitializeComponent, which runs in the constructor, sets the title
        /// without reaching an override in a derived class.
        /// </summary>
        public sealed override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        #endregion properties
        #region Constructors
        public NumericPopupForm(INlsProvider nlsProvider)
        {
            // The buttons exist only after this call, so the click handlers are attached after it.
            InitializeComponent();
            btnCancel.Click += BtnCancelOnClick;
            btnOK.Click += BtnOkOnClick;
            btnHelp.Click += BtnHelpOnClick;
            _variables = new List<VariableInfo>();
            _nlsProvider = nlsProvider;
            // Every type with a byte size can be added; Free only marks unused bytes.
            foreach (var varType in VarTypesAndSize.VarTypeAndSizeMap.Keys.Where(varType => varType != VarTypes.Free))
            {
                // In add mode SetFormData selects index 0, so the first type added here is the
                // default choice.
                comboType.Items.Add(varType);
            }
            // These replace the designer's fixed texts. The provider must know every key used
            // here.
            labelOffset.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_START_OFFSET");
            labelSize.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_SIZE_Byte");
            labelType.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_TYPE");
            labelName.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_NAME");
            labelComment.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_LABEL_COMMENT");
            btnOK.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_OK");
            btnHelp.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_HELP");
            btnCancel.Text = nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_CANCEL");
        }
        #endregion Constructors

        /// <summary>
        /// Action must be set before this call, because the switch below reads it to pick add or
        /// edit mode. The name box takes the variable's name: the root name when adding.
        /// </summary>
        public void SetFormData(VariableInfo variableInfo, uint size, string rootName, VariablePageType pageType)
        {
            // Clearing keeps a reused dialog from returning an earlier result.
            _variables.Clear();
            _originalVariable = variableInfo;
            _size = size;

            // The offset is written with invariant culture, so offset 2 shows as 2 whatever the
            // locale.
            textOffset.Text = variableInfo.Offset.ToString(CultureInfo.InvariantCulture);
            textSize.Text = size.ToString(CultureInfo.InvariantCulture);
            textName.Text = variableInfo.Name;
            textComment.Text = variableInfo.Comment;

            switch (Action)
            {
                case ActionIds.AddItem:
                {
                    // The size is shown only when adding, because OK uses it only to work out the
                    // element count.
                    textSize.Visible = true;
                    labelSize.Visible = true;
                    comboType.Enabled = true;
                    // Fixes a type choice up front, so OK's cast of SelectedItem has a value to
                    // read.
                    comboType.SelectedIndex = 0;
                    Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_FORM_TITLE_NUMERIC_POPUP_ADD");
                    break;
                }
                case ActionIds.EditItem:
                {
                    // In edit mode only the name and comment change, so the size is hidden and the
                    // type is shown but locked.
                    textSize.Visible = false;
                    labelSize.Visible = false;
                    comboType.SelectedItem = variableInfo.Type;
                    comboType.Enabled = false;
                    Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_FORM_TITLE_NUMERIC_POPUP_Edit");
                    break;
                }
            }
        }

        /// <summary>
        /// Holds the variable made or changed by OK and is empty until OK succeeds.
        /// </summary>
        public List<VariableInfo> GetFormData()
        {
            // Returns the live list, not a copy.
            return _variables;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Handling F1 here catches it wherever the focus is in the dialog. Returning true
            // stops further processing of the key, whether or not anyone is subscribed.
            if (keyData == Keys.F1)
            {
                var handler = HelpRequestEvent;
                if (handler != null)
                    handler(this, new VariableHelpRequestEventArgs(HelpContextId));
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void BtnHelpOnClick(object sender, EventArgs e)
        {
            // Nothing happens when there are no subscribers.
            HelpRequestEvent?.Invoke(sender, new VariableHelpRequestEventArgs(HelpContextId));
        }

        #region Event Handlers - Button
        private void BtnOkOnClick(object sender, EventArgs eventArgs)
        {
            // An empty name, or one the host's validator refuses, leaves the dialog open with no
            // result.
            if (textName.Text == "")
                return;
            if (VariableNameValidator != null && !VariableNameValidator.IsNameValid(textName.Text))
                return;
            // In add mode the result is always a new object, and the caller's variable is left
            // untouched.
            if (Action == ActionIds.AddItem)
            {
                var varType = (VarTypes)comboType.SelectedItem;
                // SelectedItem is always a key of this map, because the combo box is filled from
                // its keys.
                var typeSize = VarTypesAndSize.VarTypeAndSizeMap[varType];
                // The selection must hold at least one element; more than one makes an array of
                // as many whole elements as fit.
                if (_size < typeSize)
                    return;
                // The element count is _size / typeSize, rounded down. For 4 bytes of Int, 4 / 2 =
                // 2 gives an array of 2. For 6 bytes of Dint, 6 / 4 = 1 gives ArrayCount 0 and
                // leaves 2 bytes unused. No Id is set here, and the example host derives one from
                // Offset.
                _variables.Add(new VariableInfo
                    {
                        Type = varType,
                        Offset = _originalVariable.Offset,
                        Name = textName.Text,
                        Comment = textComment.Text,
                        ArrayCount = _size / typeSize > 1 ? _size / typeSize : 0
                    });
            }
            else
            {
                // In edit mode the caller's object is changed in place.
                _originalVariable.Name = textName.Text;
                _originalVariable.Comment = textComment.Text;
                // The result holds the same instance the caller passed in, so the caller already
                // sees the new name and comment.
                _variables.Add(_originalVariable);
            }
            // Setting DialogResult closes a modal dialog. This line is reached only after every
            // check has passed, so each early return leaves the dialog open.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Leaves _variables as SetFormData cleared it, so GetFormData returns an empty list after
        /// Cancel.
        /// </summary>
        private void BtnCancelOnClick(object sender, EventArgs eventArgs)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion Event Handlers - Button

        /// <summary>
        /// Disposes the designer's component container, then lets the base form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Designer layout. Offset and size are disabled, so they are shown read-only, and the
        /// constructor later replaces the fixed label and button texts.
        /// </summary>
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
            this.comboType = new System.Windows.Forms.ComboBox();
            this.labelType = new System.Windows.Forms.Label();
            this.textSize = new System.Windows.Forms.TextBox();
            this.labelSize = new System.Windows.Forms.Label();
            this.textOffset = new System.Windows.Forms.TextBox();
            this.labelOffset = new System.Windows.Forms.Label();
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
            // comboType
            // 
            this.comboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboType.Location = new System.Drawing.Point(118, 101);
            this.comboType.Name = "comboType";
            this.comboType.Size = new System.Drawing.Size(100, 21);
            this.comboType.TabIndex = 18;
            // 
            // labelType
            // 
            this.labelType.AutoSize = true;
            this.labelType.Location = new System.Drawing.Point(29, 101);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(34, 13);
            this.labelType.TabIndex = 17;
            this.labelType.Text = "Type:";
            // 
            // textSize
            // 
            this.textSize.Enabled = false;
            this.textSize.Location = new System.Drawing.Point(118, 56);
            this.textSize.Name = "textSize";
            this.textSize.Size = new System.Drawing.Size(100, 20);
            this.textSize.TabIndex = 16;
            // 
            // labelSize
            // 
            this.labelSize.AutoSize = true;
            this.labelSize.Location = new System.Drawing.Point(29, 56);
            this.labelSize.Name = "labelSize";
            this.labelSize.Size = new System.Drawing.Size(60, 13);
            this.labelSize.TabIndex = 15;
            this.labelSize.Text = "Size (Byte):";
            // 
            // textOffset
            // 
            this.textOffset.Enabled = false;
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
            // NumericPopupForm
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
            this.Controls.Add(this.comboType);
            this.Controls.Add(this.labelType);
            this.Controls.Add(this.textSize);
            this.Controls.Add(this.labelSize);
            this.Controls.Add(this.textOffset);
            this.Controls.Add(this.labelOffset);
            this.Name = "NumericPopupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "NumericPopupForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// The Name strings set in InitializeComponent, such as btnOK and textName, are the names
        /// the tests pass to EditorHost.Find, Text, Type and Press.
        /// </summary>
        private Button btnOK;
        private Button btnCancel;
        private Button btnHelp;

        private TextBox textComment;
        private Label labelComment;
        private TextBox textName;
        private Label labelName;
        private ComboBox comboType;
        private Label labelType;
        private TextBox textSize;
        private Label labelSize;
        private TextBox textOffset;
        private Label labelOffset;
    }
}
