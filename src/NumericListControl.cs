/*
 * Shows a page of variables as a grid with one row per byte, so row n is offset n and there are
 * TotalSize rows. Once the control has loaded, setting PageData rebuilds the grid in three steps:
 * InitializeDataGridDataSource fills blank rows, UpdateDataGridViewData writes each variable over
 * the rows it covers, and InitializeDatagridViewData binds the list and lays out the columns. The
 * Add and Edit buttons open one shared NumericPopupForm, and Delete collects the Ids of the
 * selected rows. Those buttons and the root-name textbox report changes only by raising
 * DataChangedEvent with a new VariablePageInfo. None of these handlers changes _variablePageInfo,
 * so the grid changes only when PageData is set again. UpdateButtonsState decides which buttons
 * are enabled, using the selection, Readonly and PrivateDialogEnabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MELSALIO.FXM.VariableEditor.DataModel;
using MELSALIO.FXM.VariableEditor.UI.Properties;

namespace MELSALIO.FXM.VariableEditor.UI
{
    //control for Numeric List page
    public class NumericListControl : UserControl, IVariableList
    {
        /// <summary>
        /// Holds the tooltip, which InitializeComponent creates with this container, and is
        /// disposed in Dispose.
        /// </summary>
        private IContainer components;

        #region Designer Controls

        private PictureBox pictureBoxState;
        private GroupBox groupName;
        private TextBox textNameRoot;
        private Button btnEdit;
        private Button btnDel;
        private Button btnAdd;
        private SeDataGridView dataGridView;
        private ToolTip toolTip;
        private PictureBox pictureBoxStateForDefaultRootName;

        #endregion Designer Controls

        /// <summary>
        /// Has one entry per byte of the page, and the list index equals the Offset. It is bound to
        /// the grid through _displayVariableListBinding.
        /// </summary>
        private readonly List<DisplayVariableItemInfo> _displayVariableList = new List<DisplayVariableItemInfo>();
        private readonly BindingSource _displayVariableListBinding = new BindingSource();
        /// <summary>
        /// Holds row icons by key name. Keys come from VariableImageKeyHelper.GetImageKey, and
        /// "byteEmpty" is used for free rows. This list is not in components, so Dispose releases
        /// it directly.
        /// </summary>
        private readonly ImageList _iconList = new ImageList();

        private VariablePageInfo _variablePageInfo;
        /// <summary>
        /// Created once in InitializeControls and reused for every Add and Edit, so its data is
        /// reset through SetFormData before each ShowDialog.
        /// </summary>
        private NumericPopupForm _frmNumericPopup;

        private readonly INlsProvider _nlsProvider;

        /// <summary>
        /// Is the control accessible
        /// </summary>
        private bool _readonly;
        /// <summary>
        /// Set by the Load handler. Until then, the PageData setter only stores the page, and the
        /// Load handler applies it afterwards.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// Gates Add and Edit only; Delete is never affected by this flag.
        /// </summary>
        private bool _privateDialogEnabled;

        /// <summary>
        /// Data change event.
        /// </summary>
        public event Delegates.VariableDataChangedHandler DataChangedEvent;

        /// <summary>
        /// Request online help event
        /// </summary>
        public event Delegates.OnlineHelpRequestHandler DisplayOnlineHelpEvent;

        /// <summary>
        /// Variable name validator
        /// </summary>
        public IVariableNameValidator VariableNameValidator { get; set; }

        /// <summary>
        /// Before Load, the setter only stores the value. After Load, it updates the modified flags
        /// and the root name, then rebuilds the grid.
        /// </summary>
        public VariablePageInfo PageData
        {
            get
            {
                return _variablePageInfo;
            }

            set
            {
                _variablePageInfo = value;

                if (!_loaded)
                {
                    return;
                }

                //Update state icon visibility
                pictureBoxState.Visible = _variablePageInfo.VariablesModified;

                // When DefaultRootName is null, the textbox and its modified flag keep whatever
                // they showed before.
                if (_variablePageInfo.DefaultRootName != null)
                {
                    pictureBoxStateForDefaultRootName.Visible = _variablePageInfo.DefaultRootName.Modified;
                    textNameRoot.Text = _variablePageInfo.DefaultRootName.RootName;
                }

                // A page without a variable list updates only the icons and root name and leaves
                // the grid as it was.
                if (_variablePageInfo.Variables == null)
                {
                    return;
                }

                // The display list is filled while the grid is detached from it (the data source
                // was set to null), and InitializeDatagridViewData then reattaches it and lays out
                // the columns.
                InitializeDataGridDataSource();
                UpdateDataGridViewData();

                InitializeDatagridViewData();
                UpdateButtonsState();
                dataGridView.Refresh();
            }
        }

        /// <summary>
        /// Sets the number of grid rows and must be set before PageData. Any variable byte at an
        /// offset of TotalSize or more makes UpdateDataGridViewData throw.
        /// </summary>
        public uint TotalSize { get; set; }

        public VariablePageType PageType { get; set; }

        /// <summary>
        /// Copied into the popup each time InitializeDatagridViewData runs, not when it is set.
        /// </summary>
        public string HelpContextIdOfPopupBox { get; set; }

        /// <summary>
        /// Setting true disables all three buttons and clears the tooltip. UpdateButtonsState
        /// returns early while readonly, so the buttons stay off until this is set false, which
        /// restores the tooltip and recomputes the buttons.
        /// </summary>
        public bool Readonly
        {
            get
            {
                return _readonly;
            }
            set
            {
                _readonly = value;
                textNameRoot.Enabled = !_readonly;
                toolTip.RemoveAll();

                if (_readonly)
                {
                    btnAdd.Enabled = false;
                    btnDel.Enabled = false;
                    btnEdit.Enabled = false;
                }
                else
                {
                    toolTip.SetToolTip(dataGridView, PrivateDialogEnabled ? _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_NUMERIC_LIST") : _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_PRIVATE_DIALOG_NOT_ALLOWED"));
                    UpdateButtonsState();
                }
            }
        }

        /// <summary>
        /// Setting false disables Add and Edit and swaps the tooltip. Setting true changes nothing
        /// at once; the buttons enable on the next UpdateButtonsState, which runs on a selection
        /// change, a PageData update or Readonly being set false.
        /// </summary>
        public bool PrivateDialogEnabled
        {
            get
            {
                return _privateDialogEnabled;
            }
            set
            {
                _privateDialogEnabled = value;

                if (!value)
                {
                    btnAdd.Enabled = false;
                    btnEdit.Enabled = false;

                    toolTip.RemoveAll();
                    toolTip.SetToolTip(dataGridView, _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_PRIVATE_DIALOG_NOT_ALLOWED"));
                }
            }
        }

        /// <summary>
        /// The popup and the icon list are not in components, so they are disposed here explicitly.
        /// The popup exists from the constructor onward.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                _frmNumericPopup.Dispose();
                _iconList.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer Generated Code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pictureBoxState = new System.Windows.Forms.PictureBox();
            this.groupName = new System.Windows.Forms.GroupBox();
            this.pictureBoxStateForDefaultRootName = new System.Windows.Forms.PictureBox();
            this.textNameRoot = new System.Windows.Forms.TextBox();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnAdd = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.dataGridView = new MELSALIO.FXM.VariableEditor.UI.SeDataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxState)).BeginInit();
            this.groupName.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStateForDefaultRootName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxState
            // 
            this.pictureBoxState.Location = new System.Drawing.Point(11, 19);
            this.pictureBoxState.Name = "pictureBoxState";
            this.pictureBoxState.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxState.TabIndex = 21;
            this.pictureBoxState.TabStop = false;
            // 
            // groupName
            // 
            this.groupName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.groupName.Controls.Add(this.pictureBoxStateForDefaultRootName);
            this.groupName.Controls.Add(this.textNameRoot);
            this.groupName.Location = new System.Drawing.Point(76, 286);
            this.groupName.Name = "groupName";
            this.groupName.Size = new System.Drawing.Size(320, 89);
            this.groupName.TabIndex = 20;
            this.groupName.TabStop = false;
            this.groupName.Text = "groupBox1";
            // 
            // pictureBoxStateForDefaultRootName
            // 
            this.pictureBoxStateForDefaultRootName.Location = new System.Drawing.Point(15, 37);
            this.pictureBoxStateForDefaultRootName.Name = "pictureBoxStateForDefaultRootName";
            this.pictureBoxStateForDefaultRootName.Size = new System.Drawing.Size(16, 16);
            this.pictureBoxStateForDefaultRootName.TabIndex = 18;
            this.pictureBoxStateForDefaultRootName.TabStop = false;
            // 
            // textNameRoot
            // 
            this.textNameRoot.Location = new System.Drawing.Point(37, 36);
            this.textNameRoot.Name = "textNameRoot";
            this.textNameRoot.Size = new System.Drawing.Size(253, 20);
            this.textNameRoot.TabIndex = 16;
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnEdit.Location = new System.Drawing.Point(429, 371);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(180, 35);
            this.btnEdit.TabIndex = 19;
            this.btnEdit.Text = "button1";
            this.btnEdit.UseVisualStyleBackColor = true;
            // 
            // btnDel
            // 
            this.btnDel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnDel.Location = new System.Drawing.Point(429, 326);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(180, 35);
            this.btnDel.TabIndex = 18;
            this.btnDel.Text = "button1";
            this.btnDel.UseVisualStyleBackColor = true;
            // 
            // btnAdd
            // 
            this.btnAdd.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnAdd.Location = new System.Drawing.Point(429, 281);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(180, 35);
            this.btnAdd.TabIndex = 17;
            this.btnAdd.Text = "button1";
            this.btnAdd.UseVisualStyleBackColor = true;
            // 
            // toolTip
            // 
            this.toolTip.IsBalloon = true;
            // 
            // dataGridView
            // 
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Location = new System.Drawing.Point(33, 19);
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.Size = new System.Drawing.Size(576, 244);
            this.dataGridView.StandardTab = true;
            this.dataGridView.TabIndex = 0;
            // 
            // NumericListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.pictureBoxState);
            this.Controls.Add(this.groupName);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.btnAdd);
            this.Name = "NumericListControl";
            this.Size = new System.Drawing.Size(624, 424);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxState)).EndInit();
            this.groupName.ResumeLayout(false);
            this.groupName.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxStateForDefaultRootName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion Designer Generated Code

        /// <summary>
        /// Load is subscribed before the designer code runs. _nlsProvider is assigned before
        /// InitializeControls because that method reads localized strings and passes the provider
        /// to the popup. Both flags start false, so all buttons start disabled.
        /// </summary>
        public NumericListControl(INlsProvider nlsProvider)
        {
            Load += NumericListControlLoad;
            //calls designer generated code
            InitializeComponent();

            _privateDialogEnabled = false;
            _readonly = false;
            _nlsProvider = nlsProvider;
            InitializeControls();
        }

        /// <summary>
        /// Each call subscribes the handlers again, adds the icons again and creates a new popup
        /// form.
        /// </summary>
        public void InitializeControls()
        {
            pictureBoxState.Image = Resource.modifiedFlag;

            pictureBoxStateForDefaultRootName.Image = Resource.modifiedFlag;
            pictureBoxStateForDefaultRootName.Visible = false;

            // The popup copies VariableNameValidator and HelpContextIdOfPopupBox at construction,
            // when both are usually still unset. Both are copied again in
            // InitializeDatagridViewData.
            _frmNumericPopup = new NumericPopupForm(_nlsProvider)
            {
                VariableNameValidator = VariableNameValidator,
                HelpContextId = HelpContextIdOfPopupBox
            };

            _frmNumericPopup.HelpRequestEvent += HandleHelpRequestEvent;

            textNameRoot.Leave += HandleNameRootLeaveEvent;
            textNameRoot.KeyDown += HandleNameRootKeyDownEvent;

            btnDel.Enabled = false;
            btnAdd.Enabled = false;
            btnEdit.Enabled = false;

            btnDel.Click += BtnDelOnClick;
            btnAdd.Click += BtnAddOnClick;
            btnEdit.Click += BtnEditOnClick;

            // The grid itself is never edited. All changes go through the popup or Delete and come
            // back as a new PageData.
            dataGridView.ReadOnly = true;
            dataGridView.AllowUserToResizeColumns = true;
            dataGridView.AllowUserToOrderColumns = false;
            dataGridView.AllowUserToResizeRows = false;
            dataGridView.RowHeadersVisible = false;
            dataGridView.ScrollBars = ScrollBars.Vertical;
            // Full-row selection makes SelectedRows hold exactly the byte rows the user picked,
            // which is what all the button logic reads.
            dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView.ColumnHeadersHeight = 32;
            dataGridView.GridColor = Color.LightGray;
            dataGridView.AllowUserToAddRows = false;
            dataGridView.BackgroundColor = Color.White;
            dataGridView.BorderStyle = BorderStyle.Fixed3D;
            dataGridView.RowTemplate.Height = 18;
            dataGridView.ShowCellToolTips = false;
            dataGridView.AllowUserToDeleteRows = false;

            dataGridView.SelectionChanged += HandleDataGridViewSelectionChanged;
            dataGridView.Resize += HandleDataGridViewResizeEvent;

            _iconList.Images.Add("bit", Resource.bit);
            _iconList.Images.Add("bitEmpty", Resource.bitEmpty);
            _iconList.Images.Add("byte", Resource._byte);
            _iconList.Images.Add("byteArray", Resource.byteArray);
            _iconList.Images.Add("byteEmpty", Resource.byteEmpty);
            _iconList.Images.Add("dwordArrayBottom", Resource.dwordArrayBottom);
            _iconList.Images.Add("dwordArrayInner", Resource.dwordArrayInner);
            _iconList.Images.Add("dwordArrayTop", Resource.dwordArrayTop);
            _iconList.Images.Add("dwordBottom", Resource.dwordBottom);
            _iconList.Images.Add("dwordInner", Resource.dwordInner);
            _iconList.Images.Add("dwordTop", Resource.dwordTop);
            _iconList.Images.Add("floatArrayBottom", Resource.floatArrayBottom);
            _iconList.Images.Add("floatArrayInner", Resource.floatArrayInner);
            _iconList.Images.Add("floatArrayTop", Resource.floatArrayTop);
            _iconList.Images.Add("floatBottom", Resource.floatBottom);
            _iconList.Images.Add("floatInner", Resource.floatInner);
            _iconList.Images.Add("floatTop", Resource.floatTop);
            _iconList.Images.Add("string", Resource._string);
            _iconList.Images.Add("stringArray", Resource.stringArray);
            _iconList.Images.Add("wordArrayBottom", Resource.wordArrayBottom);
            _iconList.Images.Add("wordArrayTop", Resource.wordArrayTop);
            _iconList.Images.Add("wordBottom", Resource.wordBottom);
            _iconList.Images.Add("wordTop", Resource.wordTop);

            btnAdd.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_ADD");
            btnDel.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_DELETE");
            btnEdit.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_BUTTON_EDIT");
            groupName.Text = _nlsProvider.GetNlsString("VARIABLE_EDITOR_GROUPBOX_TITLE");

            toolTip.RemoveAll();
            toolTip.SetToolTip(dataGridView, _nlsProvider.GetNlsString("VARIABLE_EDITOR_TOOLTIP_NUMERIC_LIST"));
        }

        /// <summary>
        /// Rebinds the list and copies the validator and help id into the popup, because callers
        /// usually set those properties after construction.
        /// </summary>
        public void InitializeDatagridViewData()
        {
            _displayVariableListBinding.DataSource = _displayVariableList;
            dataGridView.DataSource = _displayVariableListBinding;
            _frmNumericPopup.HelpContextId = HelpContextIdOfPopupBox;
            _frmNumericPopup.VariableNameValidator = VariableNameValidator;

            SetupDataGridProperties();
            UpdateButtonsState();
        }

        /// <summary>
        /// Passes the popup's help request on with the popup as sender. The local copy of the
        /// delegate is tested for null, so nothing happens when no one listens.
        /// </summary>
        private void HandleHelpRequestEvent(object sender, VariableHelpRequestEventArgs eventArgs)
        {
            var handler = DisplayOnlineHelpEvent;
            if (handler != null)
            {
                handler(sender, eventArgs);
            }
        }

        /// <summary>
        /// Done with setup
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">eventargs</param>
        private void NumericListControlLoad(object sender, EventArgs e)
        {
            // _loaded must be true before PageData is reassigned, or the setter would just store
            // the value again.
            _loaded = true;

            if (_variablePageInfo != null)
            {
                PageData = _variablePageInfo;
            }
        }

        /// <summary>
        /// Event handler for key down in Name textBox.
        /// </summary>
        /// <param name="sender">object.</param>
        /// <param name="e">KeyEventArgs.</param>
        private void HandleNameRootKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Enter commits the root name. Leaving the textbox commits it too, through
            // HandleNameRootLeaveEvent.
            if (e.KeyCode == Keys.Return)
            {
                RaiseNameRootChangedEvent();
            }
        }

        /// <summary>
        /// Raise name root changed event.
        /// </summary>
        private void RaiseNameRootChangedEvent()
        {
            // Needs PageData to have been set. A null DefaultRootName counts as "", so an empty
            // textbox then raises nothing. The page sent carries only PageType and the new root
            // name, with Variables left null. DataChangedEvent is invoked without a null check, so
            // a listener must be attached.
            var oldRootName = _variablePageInfo.DefaultRootName == null ? "" : _variablePageInfo.DefaultRootName.RootName;
            if (textNameRoot.Text != oldRootName)
            {
                var newPage = new VariablePageInfo
                {
                    PageType = _variablePageInfo.PageType,
                    DefaultRootName = new VariableRootName() { RootName = textNameRoot.Text },
                };

                DataChangedEvent(this, new VariableDataChangedEventArgs(newPage, ActionIds.UpdateDefaultRoot));                
            }
        }

        /// <summary>
        /// This is used to reposition the 'Comment' column whenever the control
        /// is resized.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">eventargs</param>
        private void HandleDataGridViewResizeEvent(object sender, EventArgs e)
        {
            // Recomputes the column layout so that the Name column stays one third of the new grid
            // width.
            SetupDataGridProperties();
        }

        /// <summary>
        /// This method handles the leave event on the RootName textbox.
        /// </summary>
        private void HandleNameRootLeaveEvent(object sender, EventArgs e)
        {
            RaiseNameRootChangedEvent();
        }

        /// <summary>
        /// Initializes the data source for the datagridview.
        /// </summary>
        private void InitializeDataGridDataSource()
        {
            // clear the dataGridView and display list
            dataGridView.DataSource = null;
            // Both bindings are cleared before the list is emptied, so the grid never shows
            // entries that are being replaced.
            _displayVariableListBinding.DataSource = null;
            _displayVariableList.Clear();

            // fill the display list with empty data
            for (var i = 0u; i < TotalSize; i++)
            {
                // Each placeholder row has an empty Id. An empty Id is how the delete and
                // button-state logic recognise a free byte. With TotalSize 0, the grid has no
                // rows.
                var newItem = new DisplayVariableItemInfo
                {
                    ItemImage = _iconList.Images["byteEmpty"],
                    Type = VarTypes.VariableSequence,
                    Offset = i,
                    Id = string.Empty
                };
                _displayVariableList.Add(newItem);
            }
        }

        /// <summary>
        /// Refresh Data Grid
        /// </summary>
        private void SetupDataGridProperties()
        {
            if (dataGridView.Columns.Contains("Position"))
            {
                dataGridView.Columns["Position"].Visible = false;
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

            if (dataGridView.Columns.Contains("Type"))
            {
                dataGridView.Columns["Type"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_TYPE");
                dataGridView.Columns["Type"].Width = 60;
                dataGridView.Columns["Type"].DisplayIndex = 1;
            }

            if (dataGridView.Columns.Contains("Offset"))
            {
                dataGridView.Columns["Offset"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_OFFSET");
                dataGridView.Columns["Offset"].Width = 60;
                dataGridView.Columns["Offset"].DisplayIndex = 2;                
            }

            if (dataGridView.Columns.Contains("Name"))
            {
                dataGridView.Columns["Name"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_NAME");
                // For example, a 576-pixel-wide grid gives Name 192 pixels, and Comment fills what
                // is left.
                dataGridView.Columns["Name"].Width = dataGridView.Width/3;
                dataGridView.Columns["Name"].DisplayIndex = 3;
            }

            if (dataGridView.Columns.Contains("Comment"))
            {
                dataGridView.Columns["Comment"].HeaderText = _nlsProvider.GetNlsString("VARIABLE_EDITOR_COLUMN_HEADER_COMMENT");
                dataGridView.Columns["Comment"].DisplayIndex = 4;
                dataGridView.Columns["Comment"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            // The hidden Position and Id columns are moved after the visible ones, giving the
            // order image, Type, Offset, Name, Comment.
            if (dataGridView.Columns.Contains("Position"))
            {
                dataGridView.Columns["Position"].DisplayIndex = 5;   
            }

            if (dataGridView.Columns.Contains("Id"))
            {
                dataGridView.Columns["Id"].DisplayIndex = 6;
            }
        }

        /// <summary>
        /// Set up list for display, update grid with the data
        /// </summary>
        private void UpdateDataGridViewData()
        {
            // Row n is the page's byte at offset n, so the variables may come in any order.
            foreach (var variableInfo in _variablePageInfo.Variables)
            {
                // An ArrayCount of 0 means a single value, which covers as many rows as the byte
                // size that VarTypeAndSizeMap gives for its type.
                if (variableInfo.ArrayCount == 0)
                {
                    //single variable
                    for (var size = 0u; size < VarTypesAndSize.VarTypeAndSizeMap[variableInfo.Type]; size++)
                    {
                        // Row index is the offset plus the byte within the variable. Example: a
                        // DWORD at 4 fills rows 4 to 7. The rows come from
                        // InitializeDataGridDataSource, so an offset plus size reaching TotalSize
                        // or more throws ArgumentOutOfRangeException.
                        var arrayIndex = (int)(variableInfo.Offset + size);
                        // Every byte row of the variable gets the same Id, so selecting any of its
                        // rows identifies the whole variable. The icon key depends on the byte's
                        // position within the variable.
                        _displayVariableList[arrayIndex].Id = variableInfo.Id;
                        _displayVariableList[arrayIndex].ItemImage = _iconList.Images[VariableImageKeyHelper.GetImageKey(variableInfo, size)];
                        _displayVariableList[arrayIndex].Type = variableInfo.Type;

                        // Only the first byte row gets the Name and Comment. The other rows keep
                        // what InitializeDataGridDataSource gave them, which sets neither.
                        if (size == 0)
                        {
                            _displayVariableList[arrayIndex].Name = variableInfo.Name;
                            _displayVariableList[arrayIndex].Comment = variableInfo.Comment;
                        }
                    }
                }
                else
                {
                    // Element k, byte b, lands at row Offset + k·size + b. For example, 3 DWORDs
                    // at offset 8 cover rows 8 to 19, and element 2 starts at row 16. GetImageKey
                    // receives b but not k.
                    for (var arrayCount = 0u; arrayCount < variableInfo.ArrayCount; arrayCount++)
                    {
                        for (var size = 0u; size < VarTypesAndSize.VarTypeAndSizeMap[variableInfo.Type]; size++)
                        {
                            // Element arrayCount starts arrayCount type sizes after the
                            // variable's own row.
                            var arrayIndex = (int)(variableInfo.Offset
                                + arrayCount * VarTypesAndSize.VarTypeAndSizeMap[variableInfo.Type] + size);
                            _displayVariableList[arrayIndex].Id = variableInfo.Id;
                            _displayVariableList[arrayIndex].ItemImage = _iconList.Images[VariableImageKeyHelper.GetImageKey(variableInfo, size)];
                            _displayVariableList[arrayIndex].Type = variableInfo.Type;

                            if (size == 0)
                            {
                                // The first element's row reads "[0]" plus the name and carries
                                // the comment. Later elements read only "[1]", "[2]" and so on.
                                if (arrayCount == 0)
                                {
                                    _displayVariableList[arrayIndex].Name =
                                    string.Format("[{0}]{1}", arrayCount, variableInfo.Name);
                                    _displayVariableList[arrayIndex].Comment = variableInfo.Comment;
                                }
                                else
                                {
                                    _displayVariableList[arrayIndex].Name = string.Format("[{0}]", arrayCount);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 'Edit' button click event handler
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="eventArgs">button click event args</param>
        private void BtnEditOnClick(object sender, EventArgs eventArgs)
        {
            // Disabled while the dialog is open. After OK, the buttons come back when PageData is
            // set again. After Cancel, UpdateButtonsState restores them.
            btnEdit.Enabled = false;

            // Edit is enabled only when every selected row shares one Id, so taking the last
            // selected row gives the same Id as any other.
            var index = dataGridView.SelectedRows.Count - 1;
            var parameterId = dataGridView.SelectedRows[index].Cells["Id"].Value.ToString();
            var variable = _variablePageInfo.Variables.FirstOrDefault(variableInfo => variableInfo.Id == parameterId);

            _frmNumericPopup.Action = ActionIds.EditItem;
            // For an edit, the popup gets the existing variable, a count of 0 and an empty root
            // name.
            _frmNumericPopup.SetFormData(variable, 0, string.Empty, _variablePageInfo.PageType);
            
            //if user clicked OK
            if (DialogResult.OK == _frmNumericPopup.ShowDialog(this))
            {
                // Without a listener, OK does nothing further and Edit stays disabled until the
                // next selection change.
                if (DataChangedEvent != null)
                {
                    RaiseDataChangedEvent(_frmNumericPopup.GetFormData(), ActionIds.EditItem);
                }
            }
            else
            {
                dataGridView.Select();
                UpdateButtonsState();
            }
        }

        /// <summary>
        /// 'Add' button click event handler
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="eventArgs">button click event args</param>
        private void BtnAddOnClick(object sender, EventArgs eventArgs)
        {
            btnAdd.Enabled = false;
            
            // determine lowest variable in the selection
            var offset = uint.Parse(dataGridView.SelectedRows[0].Cells["Offset"].Value.ToString());
            // SelectedRows is not in offset order, so this takes the minimum. For example, rows
            // selected as 7, 5, 6 give 5.
            foreach (DataGridViewRow row in dataGridView.SelectedRows)
            {
                var rowOffset = uint.Parse(row.Cells["Offset"].Value.ToString());
                if (offset >= rowOffset) offset = rowOffset;
            }

            // The root name pre-fills the new variable's name. The popup also receives the number
            // of selected bytes as the space available.
            var variableInfo = new VariableInfo { Offset = offset, Name = textNameRoot.Text };

            _frmNumericPopup.Action = ActionIds.AddItem;
            _frmNumericPopup.SetFormData(variableInfo, (uint) dataGridView.SelectedRows.Count, textNameRoot.Text, _variablePageInfo.PageType);
            
            //if user clicked OK
            if (DialogResult.OK == _frmNumericPopup.ShowDialog(this))
            {
                if (DataChangedEvent != null)
                {
                    RaiseDataChangedEvent(_frmNumericPopup.GetFormData(), ActionIds.AddItem);
                }
            }
            else
            {
                dataGridView.Select();
                UpdateButtonsState();
            }
        }

        /// <summary>
        /// 'Delete' button click event handler
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <param name="eventArgs">button click event args</param>
        private void BtnDelOnClick(object sender, EventArgs eventArgs)
        {
            // Each variable is listed once, whichever of its byte rows are selected. For example,
            // all four rows of a DWORD plus one free row give a single entry carrying only the Id.
            btnDel.Enabled = false;

            var varIds = new List<string>();
            var variableInfoList = new List<VariableInfo>();

            foreach (DataGridViewRow dataGridViewRow in dataGridView.SelectedRows)
            {
                if (dataGridViewRow.Cells["Id"].Value.ToString() == string.Empty)
                {
                    continue;
                }

                var paramId = dataGridViewRow.Cells["Id"].Value.ToString();
                if (!varIds.Contains(paramId))
                {
                    varIds.Add(paramId);
                    variableInfoList.Add(new VariableInfo {Id = paramId});
                }
            }

            // remove the item
            if (variableInfoList.Count > 0)
            {
                // A selection of free rows only sends nothing and just restores focus and the
                // buttons.
                RaiseDataChangedEvent(variableInfoList, ActionIds.DeleteItem);
            }
            else
            {
                dataGridView.Select();
                UpdateButtonsState();
            }          
        }

        /// <summary>
        /// Notifies listener of data modification
        /// </summary>
        private void RaiseDataChangedEvent(IEnumerable<VariableInfo> variables, ActionIds action)
        {
            // Sends a page holding only the given variables and the current PageType, with no
            // DefaultRootName. DataChangedEvent is invoked directly, so Delete needs a listener
            // attached.
            var newPage = new VariablePageInfo { Variables = new List<VariableInfo>() };
            newPage.Variables.AddRange(variables);
            newPage.PageType = _variablePageInfo.PageType;
            DataChangedEvent(this, new VariableDataChangedEventArgs(newPage, action));
        }

        /// <summary>
        /// Enable buttons based on selected rows
        /// </summary>
        /// <param name="sender">dataGridView</param>
        /// <param name="eventArgs">event arguments</param>
        private void HandleDataGridViewSelectionChanged(object sender, EventArgs eventArgs)
        {
            UpdateButtonsState();
        }

        /// <summary>
        /// Update the state of the Add, Del, and Edit buttons based on
        /// what was selected.
        /// </summary>
        private void UpdateButtonsState()
        {
            // Leaves the buttons as the Readonly setter left them, all disabled.
            if (_readonly)
            {
                return;
            }

            var selectedLinesContainsVariables = SelectedLinesContainsVariables();
            var selectedLinesOnlyContainsOneVariable = SelectedLinesOnlyContainsOneVariable();

            // When private dialogs are off, Add and Edit are not touched and stay disabled. Add
            // needs a non-empty selection made only of free rows, and Edit needs exactly one
            // variable.
            if (PrivateDialogEnabled)
            {
                btnEdit.Enabled = selectedLinesOnlyContainsOneVariable;
                btnAdd.Enabled = !selectedLinesContainsVariables && dataGridView.SelectedRows.Count > 0;
            }

            // Delete depends only on at least one selected row belonging to a variable.
            btnDel.Enabled = selectedLinesContainsVariables;
        }

        /// <summary>
        /// Checks whether the selected lines contain a variable.
        /// </summary>
        /// <returns>true if one or more variable is selected</returns>
        private bool SelectedLinesContainsVariables()
        {
            // A row belongs to a variable exactly when its Id cell is not empty.
            return dataGridView.SelectedRows.Cast<DataGridViewRow>().Any(dataGridViewRow => dataGridViewRow.Cells["Id"].Value.ToString() != string.Empty);
        }

        /// <summary>
        /// This method is used to check that the 'edit' button is pressed only when 
        /// the selected lines correspond to one variable.
        /// </summary>
        /// <returns>true the 'edit' button can be pressed.</returns>
        private bool SelectedLinesOnlyContainsOneVariable()
        {
            // Returns false as soon as a selected row is free or two Ids differ. For example, rows
            // 4 to 7 of one DWORD give true, and rows 4 to 8 with row 8 free give false.
            if (dataGridView.SelectedRows.Count == 0)
            {
                return false;
            }

            if (dataGridView.SelectedRows.Count == 1 
                && dataGridView.SelectedRows[0].Cells["Id"].Value.ToString() != string.Empty)
            {
                return true;
            }

            var selectedId = string.Empty;
            foreach (DataGridViewRow dataGridViewRow in dataGridView.SelectedRows)
            {
                if (dataGridViewRow.Cells["Id"].Value.ToString() == string.Empty)
                {
                    return false;
                }

                // The first row past the empty-Id check seeds selectedId, and every later row must
                // match it.
                if (selectedId == string.Empty)
                {
                    selectedId = dataGridViewRow.Cells["Id"].Value.ToString();
                }
                else if (selectedId != dataGridViewRow.Cells["Id"].Value.ToString())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
