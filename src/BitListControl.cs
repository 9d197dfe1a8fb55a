/*
 * A WinForms user control that shows a page of bit variables as a grid with one row for every bit
 * of TotalSize bytes. It lets the user add, edit or delete variables through a BitPopupForm dialog
 * and edit a default root name. Page data given to PageData is only stored until the Load event;
 * the Load handler then sets it again so it is applied. Applying rebuilds a list of empty bit
 * rows, writes each BitVariableInfo into its row, rebinds the grid and refreshes the buttons. User
 * actions never change the page itself: they build a new VariablePageInfo with an action id and
 * raise DataChangedEvent for the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using MELSALIO.FXM.VariableEditor.DataModel;
using MELSALIO.FXM.VariableEditor.UI.Properties;

namespace MELSALIO.FXM.VariableEditor.UI
{
    public class BitListControl : UserControl, IVariableList
    {
        #region private members

        private IContainer components;
        private GroupBox groupName;
        private TextBox textNameRoot;
        private Button btnEdit;
        private Button btnDel;
        private Button btnAdd;
        private PictureBox pictureBoxState;
        private SeDataGridView dataGridView;
        /// <summary>
        /// One entry per bit in offset-major order, so the entry for offset o and position p sits
        /// at index o*8+p; InitializeDataGridDataSource refills it and UpdateDataGridViewData
        /// changes entries in place.
        /// </summary>
        private readonly List<DisplayVariableItemInfo> _displayVariableList = new List<DisplayVariableItemInfo>();
        /// <summary>
        /// Sits between the list and the grid; setting its DataSource again makes the grid show the
        /// list's current contents.
        /// </summary>
        private readonly BindingSource _displayVariableListBinding = new BindingSource();
        private ToolTip toolTip;
        private VariablePageInfo _variablePageInfo;
        private BitPopupForm _frmBitPopup;
        private PictureBox pictureBoxStateForDefaultRootName;
        private readonly INlsProvider _nlsProvider;
        /// <summary>
        /// Set by the Load handler; until then the PageData setter only stores the page.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// While true, UpdateButtonsState returns at once, so the buttons keep the disabled state
        /// that UpdateControlsState gave them.
        /// </summary>
        private bool _readonly;
        /// <summary>
        /// Gates only Add and Edit; Delete is enabled from the selection alone.
        /// </summary>
        private bool _privateDialogEnabled;
        #endregion

        #region constructor
        public BitListControl(INlsProvider nlsProvider)
        {            
            this.Load += new System.EventHandler(this.BitListControl_Load);
            InitializeComponent();
            // All three buttons start disabled; they are enabled from the selection only once data
            // is bound.
            _privateDialogEnabled = false;
            _readonly = false;
            _nlsProvider = nlsProvider;
            // The popup is created here; VariableNameValidator reaches it in
            // InitializeDatagridViewData.
            InitializeControls();
            // Both modified flags stay hidden until a page is applied after Load.
            pictureBoxState.Image = Resource.modifiedFlag;
            pictureBoxState.Visible = false;

            pictureBoxStateForDefaultRootName.Image = Resource.modifiedFlag;
            pictureBoxStateForDefaultRootName.Visible = false;
        }
        #endregion

        #region public members


        /// <summary>
        /// The setter applies the page only after Load. When Variables is null it stops after the
        /// root name and flag, so the grid keeps its previous rows.
        /// </summary>
        public VariablePageInfo PageData
        {
            set
            {
                _variablePageInfo = value;
                if (_loaded)
                {
                    pictureBoxState.Visible = _variablePageInfo.VariablesModified;
                    // A null DefaultRootName leaves the text box and its flag untouched.
                    if (_variablePageInfo.DefaultRootName != null)
                    {
                        pictureBoxStateForDefaultRootName.Visible = _variablePageInfo.DefaultRootName.Modified;
                        textNameRoot.Text = _variablePageInfo.DefaultRootName.RootName;
                    }
                    if (_variablePageInfo.Variables == null)
                    {
                        return;
                    }

                    // Order matters: the empty rows must exist before UpdateDataGridViewData
                    // indexes into them, and that method rebinds the grid before the buttons read
                    // the selection.
                    InitializeDataGridDataSource();
                    UpdateDataGridViewData();
                    UpdateButtonsState();
                }
            }
            get
            {
                return _variablePageInfo;
            }
        }

        /// <summary>
        /// Number of bytes on the page; the grid gets TotalSize*8 rows, for example 4 gives 32. It
        /// must be set before the page is applied, since InitializeDataGridDataSource reads it.
        /// </summary>
        public uint TotalSize { get; set; }
        public VariablePageType PageType { get; set; }
        /// <summary>
        /// Copied into the popup by InitializeDatagridViewData, so a change takes effect at the
        /// next rebind.
        /// </summary>
        public string HelpContextIdOfPopupBox { get; set; }

        public event Delegates.VariableDataChangedHandler DataChangedEvent;
        public event Delegates.OnlineHelpRequestHandler DisplayOnlineHelpEvent;

        /// <summary>
        /// Also copied into the popup only by InitializeDatagridViewData.
        /// </summary>
        public IVariableNameValidator VariableNameValidator { get; set; }

        public bool Readonly
        {
            get { return _readonly; }
            set
            {
                _readonly = value;
                // Setting the value first matters: UpdateControlsState calls UpdateButtonsState,
                // which checks _readonly.
                UpdateControlsState(_readonly);
            }
        }

        public bool PrivateDialogEnabled
        {
            get
            {
                return _privateDialogEnabled;
            }

            set
            {
                _privateDialogEnabled = value;
                // Setting false disables Add and Edit and swaps the tooltip; setting true enables
                // nothing here, UpdateButtonsState does that on its next run.
                if (!value)
                {
                    btnAdd.Enabled = false;
                    btnEdit.Enabled = false;
                    // RemoveAll first so the grid keeps a single tooltip text.
                    this.toolTip.RemoveAll();
                    this.toolTip.SetToolTip(this.dataGridView, _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_PRIVATE_DIALOG_NOT_ALLOWED"));
                }
            }
        }
        #endregion 

        #region private methods
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The popup is not added to components, so it is disposed here separately.
                _frmBitPopup.Dispose();
            }
            base.Dispose(disposing);
        }
         
        /// <summary>
        /// Designer layout; the button and group texts set here are replaced with NLS strings in
        /// InitializeControls.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupName = new System.Windows.Forms.GroupBox();
            this.pictureBoxStateForDefaultRootName = new System.Windows.Forms.PictureBox();
            this.textNameRoot = new System.Windows.Forms.TextBox();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.pictureBoxState = new System.Windows.Forms.PictureBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.dataGridView = new SeDataGridView();
            this.groupName.SuspendLayout();
            ((ISupportInitialize)(this.pictureBoxStateForDefaultRootName)).BeginInit();
            ((ISupportInitialize)(this.pictureBoxState)).BeginInit();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // groupName
            // 
            this.groupName.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.groupName.Controls.Add(this.pictureBoxStateForDefaultRootName);
            this.groupName.Controls.Add(this.textNameRoot);
            this.groupName.Location = new System.Drawing.Point(76, 286);
            this.groupName.Name = "groupName";
            this.groupName.Size = new System.Drawing.Size(320, 89);
            this.groupName.TabIndex = 14;
            this.groupName.TabStop = false;
            this.groupName.Text = "groupBox1";
            // 
            // pictureBoxStateForDefaultRootName
            // 
            this.pictureBoxStateForDefaultRootName.Location = new System.Drawing.Point(15, 37);
            this.pictureBoxStateForDefaultRootName.Name = "pictureBoxStateForDefaultRootName";
            this.pictureBoxStateForDefaultRootName.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxStateForDefaultRootName.TabIndex = 17;
            this.pictureBoxStateForDefaultRootName.TabStop = false;
            // 
            // textNameRoot
            // 
            this.textNameRoot.Location = new System.Drawing.Point(37, 36);
            this.textNameRoot.Name = "textNameRoot";
            this.textNameRoot.Size = new System.Drawing.Size(253, 20);
            this.textNameRoot.TabIndex = 10;
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnEdit.Location = new System.Drawing.Point(425, 371);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(180, 35);
            this.btnEdit.TabIndex = 13;
            this.btnEdit.Text = "Edit Variable";
            this.btnEdit.UseVisualStyleBackColor = true;
            // 
            // btnDel
            // 
            this.btnDel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnDel.Location = new System.Drawing.Point(425, 326);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(180, 35);
            this.btnDel.TabIndex = 12;
            this.btnDel.Text = "Delete Variables(s)";
            this.btnDel.UseVisualStyleBackColor = true;
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnAdd.Location = new System.Drawing.Point(425, 281);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(180, 35);
            this.btnAdd.TabIndex = 11;
            this.btnAdd.Text = "Add Variable(s)";
            this.btnAdd.UseVisualStyleBackColor = true;
            // 
            // pictureBoxState
            // 
            this.pictureBoxState.Location = new System.Drawing.Point(11, 19);
            this.pictureBoxState.Name = "pictureBoxState";
            this.pictureBoxState.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxState.TabIndex = 15;
            this.pictureBoxState.TabStop = false;
            // 
            // toolTip
            // 
            this.toolTip.IsBalloon = true;
            // 
            // dataGridView
            // 
            this.dataGridView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Location = new System.Drawing.Point(33, 19);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.Size = new System.Drawing.Size(576, 244);
            this.dataGridView.StandardTab = true;
            this.dataGridView.TabIndex = 0;
            // 
            // BitListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.pictureBoxState);
            this.Controls.Add(this.groupName);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.btnAdd);
            this.Name = "BitListControl";
            this.Size = new System.Drawing.Size(624, 424);
            this.groupName.ResumeLayout(false);
            this.groupName.PerformLayout();
            ((ISupportInitialize)(this.pictureBoxStateForDefaultRootName)).EndInit();
            ((ISupportInitialize)(this.pictureBoxState)).EndInit();
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Called from the constructor. Each call creates a new popup and subscribes the button,
        /// text box and grid handlers again.
        /// </summary>
        public void InitializeControls()
        {
            // The validator is still unset during construction; InitializeDatagridViewData copies it
            // again.
            _frmBitPopup = new BitPopupForm(_nlsProvider) { VariableNameValidator = VariableNameValidator };
            // Help requests from the popup are passed on through DisplayOnlineHelpEvent.
            _frmBitPopup.HelpRequestEvent += HandleHelpRequestEvent;

            btnDel.Enabled = false;
            btnAdd.Enabled = false;
            btnEdit.Enabled = false;

            btnDel.Click += BtnDelOnClick;
            btnAdd.Click += BtnAddOnClick;
            btnEdit.Click += BtnEditOnClick;
            textNameRoot.Leave += HandleNameRootLeaveEvent;
            textNameRoot.KeyDown += HandleNameRootKeyDownEvent;

            // The grid itself is never edited; every change goes through the popup and
            // DataChangedEvent.
            dataGridView.ReadOnly = true;
            dataGridView.AllowUserToResizeColumns = true;
            dataGridView.AllowUserToOrderColumns = false;
            dataGridView.AllowUserToResizeRows = false;
            dataGridView.RowHeadersVisible = false;
            dataGridView.ScrollBars = ScrollBars.Vertical;
            // With full-row selection, SelectedRows holds every selected line, which the button
            // handlers and UpdateButtonsState read.
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.ColumnHeadersHeight = 32;
            dataGridView.GridColor = System.Drawing.Color.LightGray;
            dataGridView.AllowUserToAddRows = false;
            dataGridView.BackgroundColor = System.Drawing.Color.White;
            dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            dataGridView.RowTemplate.Height = 18;
            dataGridView.ShowCellToolTips = false;
            dataGridView.AllowUserToDeleteRows = false;

            dataGridView.SelectionChanged += HandleDataGridViewSelectionChanged;
            // The Name column width is a third of the grid width, so column setup is repeated on
            // each resize.
            dataGridView.Resize += HandleDataGridViewResizeEvent;
            btnAdd.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_ADD");
            btnDel.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_DELETE");
            btnEdit.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_EDIT");
            groupName.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_GROUPBOX_TITLE");

            this.toolTip.RemoveAll();
            this.toolTip.SetToolTip(this.dataGridView, _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_BIT_LIST"));
        }

        /// <summary>
        /// Binds the list, pushes the help id and validator into the popup, then sets up columns
        /// and buttons. The grid generates its columns from the bound items' properties, so column
        /// setup has to come after binding.
        /// </summary>
        public void InitializeDatagridViewData()
        {
            // InitializeDataGridDataSource cleared both data sources; assigning them again shows
            // the refilled list.
            _displayVariableListBinding.DataSource = _displayVariableList;
            dataGridView.DataSource = _displayVariableListBinding;
            _frmBitPopup.HelpContextId = HelpContextIdOfPopupBox;
            _frmBitPopup.VariableNameValidator = VariableNameValidator;
            SetupDataGridProperties();
            UpdateButtonsState();
        }

        private void HandleHelpRequestEvent(object sender, VariableHelpRequestEventArgs eventArgs)
        {
            // Raised only when there is a subscriber.
            if (DisplayOnlineHelpEvent != null)
            {
                DisplayOnlineHelpEvent(sender, eventArgs);
            }
        }
        private void BitListControl_Load(object sender, EventArgs e)
        {
           // _loaded must be true before the stored page is set again, or the setter would only
           // store it once more.
           _loaded = true;
           if (_variablePageInfo != null)
           {
               PageData = _variablePageInfo;
           }
        }
        private void HandleNameRootKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Enter commits the root name; leaving the box does the same.
            if (e.KeyCode == Keys.Return)
            {
                RaiseNameRootChangedEvent();
            }
        }
        private void HandleDataGridViewResizeEvent(object sender, EventArgs e)
        {
            SetupDataGridProperties();
        }

        /// <summary>
        /// Raises ModifyRootName only when the text differs from the current root name, with a null
        /// root name compared as "". The page sent carries only PageType and the new root name, no
        /// variables.
        /// </summary>
        private void RaiseNameRootChangedEvent()
        {
            var rootName = _variablePageInfo.DefaultRootName == null ? "" : _variablePageInfo.DefaultRootName.RootName;
            
            if (textNameRoot.Text != rootName)
            {
                var newPage = new VariablePageInfo
                {
                    PageType = _variablePageInfo.PageType,
                    DefaultRootName = new VariableRootName { RootName = textNameRoot.Text }
                };
                DataChangedEvent(this, new VariableDataChangedEventArgs(newPage, ActionIds.ModifyRootName));
            }
        }

        private void HandleNameRootLeaveEvent(object sender, EventArgs e)
        {
            RaiseNameRootChangedEvent();
        }

        /// <summary>
        /// Detaches the grid and the binding, then refills the list with TotalSize*8 free bits.
        /// Example: TotalSize 2 gives 16 rows, and offset 1, position 0 lands at index 8. An empty
        /// Id marks a free bit for SelectedLinesContainsVariables and BtnDelOnClick.
        /// </summary>
        private void InitializeDataGridDataSource()
        {
            dataGridView.DataSource = null;
            _displayVariableListBinding.DataSource = null;
            _displayVariableList.Clear();

            for (uint offset = 0; offset < TotalSize; offset++)
            {
                for (uint position = 0; position < 8; position++)
                {
                    var item = new DisplayVariableItemInfo
                                        {
                                            ItemImage = Resource.bitEmpty.ToBitmap(),
                                            Offset = offset,
                                            Position = position,
                                            Id = string.Empty
                                        };
                    _displayVariableList.Add(item);
                }
            }
        }

        /// <summary>
        /// Read-only disables the text box and all buttons and removes the tooltip; otherwise the
        /// tooltip follows PrivateDialogEnabled and the buttons are recomputed.
        /// </summary>
        private void UpdateControlsState(bool isReadonly)
        {
            textNameRoot.Enabled = !isReadonly;

            this.toolTip.RemoveAll();

            if (isReadonly)
            {
                btnAdd.Enabled	= false;
                btnDel.Enabled	= false;
                btnEdit.Enabled	= false;
            }
            else
            {
                this.toolTip.SetToolTip(this.dataGridView, 
                                this.PrivateDialogEnabled ? 
                                    _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_BIT_LIST") : 
                                    _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_PRIVATE_DIALOG_NOT_ALLOWED"));

                UpdateButtonsState();
            }

        }
        /// <summary>
        /// Columns exist only after binding, so each one is touched only if present. Type and Id
        /// are hidden and moved last, but the handlers still read Id through Cells["Id"].
        /// </summary>
        private void SetupDataGridProperties()
        {
            if (dataGridView.Columns.Contains("Type"))
            {
                dataGridView.Columns["Type"].Visible = false;
            }
            if (dataGridView.Columns.Contains("Id"))
            {
                dataGridView.Columns["Id"].Visible = false;
            }            

            if (dataGridView.Columns.Contains("ItemImage"))
            {
                dataGridView.Columns["ItemImage"].HeaderText = "";
                dataGridView.Columns["ItemImage"].Width = 30;
                dataGridView.Columns["ItemImage"].DisplayIndex = 0;
            }
            if (dataGridView.Columns.Contains("Offset"))
            {
                dataGridView.Columns["Offset"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_OFFSET");
                dataGridView.Columns["Offset"].Width = 60;
                dataGridView.Columns["Offset"].DisplayIndex = 1;
            }
            if (dataGridView.Columns.Contains("Position"))
            {
                dataGridView.Columns["Position"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_POSITION");
                dataGridView.Columns["Position"].Width = 60;
                dataGridView.Columns["Position"].DisplayIndex = 2;
            }
            if (dataGridView.Columns.Contains("Name"))
            {
                dataGridView.Columns["Name"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_NAME");
                // Example: a 576-pixel grid gives a 192-pixel Name column, and Comment fills what
                // remains.
                dataGridView.Columns["Name"].Width = dataGridView.Width / 3;
                dataGridView.Columns["Name"].DisplayIndex = 3;
            }
            if (dataGridView.Columns.Contains("Comment"))
            {
                dataGridView.Columns["Comment"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_COMMENT");
                dataGridView.Columns["Comment"].DisplayIndex = 4;
                dataGridView.Columns["Comment"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            if (dataGridView.Columns.Contains("Type"))
            {
                dataGridView.Columns["Type"].DisplayIndex = 5;
            }
            if (dataGridView.Columns.Contains("Id"))
            {
                dataGridView.Columns["Id"].DisplayIndex = 6;
            }
        }

        /// <summary>
        /// Each bit variable goes to the row of its own bit, whatever the order of the list.
        /// </summary>
        private void UpdateDataGridViewData()
        {
            foreach (var variable in _variablePageInfo.Variables)
            {
                // Entries that are not BitVariableInfo are skipped.
                var bitVariable = variable as BitVariableInfo;
                if (bitVariable != null)
                {
                    // Example: a variable at offset 2 bit 3 gives index 2*8+3 = 19.
                    var index = (int)(variable.Offset * 8 + bitVariable.Position);
                    // Only the variable's own bit row changes; every other row keeps the empty
                    // image from InitializeDataGridDataSource.
                    _displayVariableList[index].ItemImage = Resource.bit.ToBitmap();
                    _displayVariableList[index].Id = bitVariable.Id;
                    _displayVariableList[index].Name = bitVariable.Name;
                    _displayVariableList[index].Comment = bitVariable.Comment;
                    _displayVariableList[index].Offset = variable.Offset;
                    _displayVariableList[index].Position = bitVariable.Position;
                }
            }
            // Rebinding makes the grid show the changed entries.
            InitializeDatagridViewData();
        }

        /// <summary>
        /// Edit is enabled only for exactly one selected row that holds a variable. Its Id finds
        /// the variable, which opens in Modify mode with count 0 and no root name. OK raises
        /// DataChangedEvent with the popup's data; Cancel returns focus to the grid and recomputes
        /// the buttons.
        /// </summary>
        private void BtnEditOnClick(object sender, EventArgs eventArgs)
        {
            var parameterId = dataGridView.SelectedRows[0].Cells["Id"].Value.ToString();
            // A missing Id or a variable that is not a BitVariableInfo reaches SetFormData as
            // null.
            var variableInfo = _variablePageInfo.Variables.FirstOrDefault(variable => variable.Id == parameterId);

            _frmBitPopup.Action = ActionIds.Modify;
            _frmBitPopup.SetFormData(variableInfo as BitVariableInfo, 0, "", _variablePageInfo.PageType);

            //User select'OK'to close BitPopupForm
            if (DialogResult.OK == _frmBitPopup.ShowDialog(this))
            {
                if (DataChangedEvent != null)
                {
                    RaiseDataChangedEvent(_frmBitPopup.GetFormData(), ActionIds.Modify);
                }
            }
            else //User select'Cancel'to close BitPopupForm
            {
                dataGridView.Select();
                UpdateButtonsState();
            }

        }

        /// <summary>
        /// The new variable starts at the selected row with the lowest bit: the lowest offset, then
        /// the lowest position, whatever the order of SelectedRows.
        /// </summary>
        private void BtnAddOnClick(object sender, EventArgs eventArgs)
        {
            // Add stays off after OK until UpdateButtonsState runs again, for example when the
            // selection changes or the host sets PageData.
            btnAdd.Enabled = false;
            // Seeded from the first selected row and lowered by the loop. Example: rows (1,5),
            // (0,7), (1,2) give offset 0, position 7.
            var offsetMin = uint.Parse(dataGridView.SelectedRows[0].Cells["Offset"].Value.ToString());
            var position = uint.Parse(dataGridView.SelectedRows[0].Cells["Position"].Value.ToString());

            foreach (DataGridViewRow row in dataGridView.SelectedRows)
            {
                var rowOffset = uint.Parse(row.Cells["Offset"].Value.ToString());
                var rowPosition = uint.Parse(row.Cells["Position"].Value.ToString());
                // Offset is compared first; position decides only between rows of the same offset.
                if (offsetMin > rowOffset || (offsetMin == rowOffset && position > rowPosition))
                {
                    offsetMin = rowOffset;
                    position = rowPosition;
                }
            }

            var variableInfo = new BitVariableInfo
                {
                    Offset = offsetMin, 
                    Position = position, 
                    Name = textNameRoot.Text
                };

            _frmBitPopup.Action = ActionIds.Add;
            // The popup gets the number of selected rows and the current root name text along with
            // the start bit.
            _frmBitPopup.SetFormData(variableInfo, (uint)dataGridView.SelectedRows.Count, textNameRoot.Text, _variablePageInfo.PageType);

            //User select OK to close BitPopupForm
            if (DialogResult.OK == _frmBitPopup.ShowDialog(this))
            {
                if (DataChangedEvent != null)
                {
                    RaiseDataChangedEvent(_frmBitPopup.GetFormData(), ActionIds.Add);
                }
            }
            else //User select Cancel to close BitPopupForm
            {
                dataGridView.Select();
                UpdateButtonsState();
            }
        }
        
        /// <summary>
        /// Collects the distinct Ids of selected rows that hold variables and raises Delete with
        /// BitVariableInfo objects that carry only the Id. When no selected row holds a variable,
        /// it only refocuses the grid and recomputes the buttons.
        /// </summary>
        private void BtnDelOnClick(object sender, EventArgs eventArgs)
        {
            btnEdit.Enabled = false;
            var varIds = new List<string>();
            var variableInfoList = new List<BitVariableInfo>();

            foreach (DataGridViewRow dataGridViewRow in dataGridView.SelectedRows)
            {
                // Empty Id rows are free bits and have nothing to delete.
                if (dataGridViewRow.Cells["Id"].Value.ToString() == string.Empty)
                {
                    continue;
                }

                var id = dataGridViewRow.Cells["Id"].Value.ToString();
                
                // Each Id is sent only once, even if several selected rows carry it.
                if (!varIds.Contains(id))
                {
                    varIds.Add(id);
                    variableInfoList.Add(new BitVariableInfo
                                                {
                                                    Id = id
                                                });
                }
            }

            if (variableInfoList.Count > 0)
            {
                RaiseDataChangedEvent(variableInfoList, ActionIds.Delete);
            }
            else
            {
                dataGridView.Select();
                UpdateButtonsState();
            }

        }

        /// <summary>
        /// Wraps the variables in a new page that has the current page type and sends it with the
        /// action; the page shown here is not changed.
        /// </summary>
        private void RaiseDataChangedEvent(IEnumerable<BitVariableInfo> bitVariables, ActionIds action)
        {
            var newPage = new VariablePageInfo
            {
                Variables = new List<VariableInfo>()
            };

            foreach (var bitVariable in bitVariables)
            {
                newPage.Variables.Add(bitVariable);
            }
            newPage.PageType = _variablePageInfo.PageType;

            DataChangedEvent(this, new VariableDataChangedEventArgs(newPage, action));
        }

        private void HandleDataGridViewSelectionChanged(object sender, EventArgs eventArgs)
        {
            UpdateButtonsState();
        }

        /// <summary>
        /// Delete follows the selection alone, while Add and Edit change only when the private
        /// dialog is enabled; otherwise they keep the state the PrivateDialogEnabled setter gave
        /// them.
        /// </summary>
        private void UpdateButtonsState()
        {
            if (_readonly)
            {
                return;
            }

            var selectedLinesContainsVariable = SelectedLinesContainsVariables();
            if (_privateDialogEnabled)
            {
                // Example: one selected row holding a variable enables Edit and Delete and
                // disables Add.
                btnEdit.Enabled = dataGridView.SelectedRows.Count == 1 && selectedLinesContainsVariable;
                // Add needs at least one selected row, all of them empty bits.
                btnAdd.Enabled = !selectedLinesContainsVariable && dataGridView.SelectedRows.Count > 0;
            }
            btnDel.Enabled = selectedLinesContainsVariable;
        }

        private bool SelectedLinesContainsVariables()
        {
            // A row counts as a variable when its Id cell is not the empty string.
            return dataGridView.SelectedRows.Cast<DataGridViewRow>().Any(dataGridViewRow => (string)dataGridViewRow.Cells["Id"].Value != string.Empty);
        }
        #endregion

    }
}
