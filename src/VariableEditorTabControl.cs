#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MELSALIO.FXM.VariableEditor.DataModel;
using MELSALIO.FXM.VariableEditor.UI.Properties;

#endregion

namespace MELSALIO.FXM.VariableEditor.UI
{
    /// <summary>
    /// Tab control for variable editor.
    /// </summary>
    public class VariableEditorTabControl : UserControl
    {
        #region Private Const Fields

        /// <summary>
        /// Image key for modified flag
        /// </summary>
        private const string ImageKeyModifiedFlag = "ModifiedFlag";

        #endregion

        #region Private Fields

        /// <summary>
        /// private readonly field
        /// </summary>
        private readonly Dictionary<VariablePageType, IVariableList> _variablePageControlsMap
            = new Dictionary<VariablePageType, IVariableList>();

        /// <summary>
        /// readonly field
        /// </summary>
        private bool _readonly;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// internal tab control holding the variable pages
        /// </summary>
        private TabControl internalTabControl;

        #endregion

        #region Public Properties

        /// <summary>
        /// nls provider
        /// </summary>
        public INlsProvider NlsProvider { get; set; }

        /// <summary>
        /// variable name validator
        /// </summary>
        public IVariableNameValidator VariableNameValidator { get; set; }

        #endregion

        #region Public Events

        /// <summary>
        /// To inform user that a variable data has been modified
        /// </summary>
        public event Delegates.VariableDataChangedHandler DataChangedEvent;

        /// <summary>
        /// To display online help according to help context id
        /// </summary>
        public event Delegates.OnlineHelpRequestHandler HelpRequestEvent;

        #endregion

        #region Public Constructors

        /// <summary>
        /// constructor
        /// </summary>
        public VariableEditorTabControl()
        {
            InitializeComponent();
            // The image list holds the single entry that tab pages refer to by key when they are
            // flagged as modified.
            var imageList = new ImageList();
            imageList.Images.Add(ImageKeyModifiedFlag, Resource.modifiedFlag);
            internalTabControl.ImageList = imageList;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// help context id for bit variable list popup box
        /// </summary>
        public string BitVariableHelpContextId { get; set; }

        /// <summary>
        /// help context id for variable list popup box
        /// </summary>
        public string VariableHelpContextId { get; set; }

        /// <summary>
        /// this flag indicates if to line the controls readonly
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

                // The map is created once as a readonly field, so this check never returns early
                // here; the flag is stored before the loop either way.
                if (_variablePageControlsMap == null)
                {
                    return;
                }

                // Pages built later by InitializeVariablePages take the flag when they are created.
                foreach (KeyValuePair<VariablePageType, IVariableList> pair in _variablePageControlsMap)
                {
                    pair.Value.Readonly = _readonly;
                }
            }
        }

        /// <summary>
        /// switch for dialog box's display on different windows
        /// true for private, false for public
        /// </summary>
        public bool PrivateDialogEnabled 
        { 
            get;
            set; 
        }

        #endregion

        #region Methods

        /// <summary>
        /// initialize variable pages
        /// </summary>
        /// <param name="variablePages">variable pages</param>
        public void InitializeVariablePages(List<VariablePageInfo> variablePages)
        {
            // Rebuilding starts from empty so that a second call does not throw on Dictionary.Add
            // for a page type that is already mapped. The old tab pages are disposed with their
            // list controls.
            _variablePageControlsMap.Clear();
            var oldTabPages = internalTabControl.TabPages.Cast<TabPage>().ToList();
            internalTabControl.TabPages.Clear();
            oldTabPages.ForEach(tabPage => tabPage.Dispose());

            // A null list throws here. Page types other than the four handled below get no tab and
            // no map entry, so RefreshVariables skips them. The same page type twice in one list
            // throws on Add after its tab has already been added.
            foreach (VariablePageInfo variablePageInfo in variablePages)
            {           
                var tabPageTitle = GetTabPageTitle(variablePageInfo.PageType);
                // The page type is kept in Tag so that RefreshVariables can find the tab again by
                // type instead of by index. The page starts at the tab control's size, since a list
                // control first laid out in the small default size of a new TabPage keeps its grid
                // over its buttons under Mono.
                var tabPage = new TabPage(tabPageTitle)
                {
                    Tag = variablePageInfo.PageType,
                    Size = internalTabControl.DisplayRectangle.Size
                };
                
                if (variablePageInfo.PageType == VariablePageType.Input
                    || variablePageInfo.PageType == VariablePageType.Output)
                {
                    // NlsProvider, the validator, PrivateDialogEnabled and the help id are copied
                    // at creation time. Setting those properties later does not reach pages that
                    // already exist.
                    var numericControl = new NumericListControl(NlsProvider)
                    {
                        Dock = DockStyle.Fill,
                        TotalSize = variablePageInfo.TotalSize,
                        PageType = variablePageInfo.PageType,
                        VariableNameValidator = VariableNameValidator,
                        PrivateDialogEnabled = PrivateDialogEnabled,
                        Readonly = _readonly,
                        HelpContextIdOfPopupBox = VariableHelpContextId
                    };
                    
                    // The grid is filled after the initializer has set TotalSize and PageType,
                    // which the control presumably sizes its rows from.
                    numericControl.InitializeDatagridViewData();
                    numericControl.DataChangedEvent += HandleDataChangedEvent;
                    numericControl.DisplayOnlineHelpEvent += HandleDisplayOnlineHelp;

                    tabPage.Controls.Add(numericControl);
                    // Tabs are added in the order of the input list, so that order decides the tab
                    // order on screen.
                    internalTabControl.TabPages.Add(tabPage);
                    _variablePageControlsMap.Add(variablePageInfo.PageType, numericControl);
                }
                else if (variablePageInfo.PageType == VariablePageType.InputBit
                    || variablePageInfo.PageType == VariablePageType.OutputBit)
                {
                    // Bit pages take BitVariableHelpContextId, while numeric pages take
                    // VariableHelpContextId.
                    var bitControl = new BitListControl(NlsProvider)
                    {
                        Dock = DockStyle.Fill,
                        TotalSize = variablePageInfo.TotalSize,
                        PageType = variablePageInfo.PageType,
                        VariableNameValidator = VariableNameValidator,
                        PrivateDialogEnabled = PrivateDialogEnabled,
                        Readonly = _readonly,
                        HelpContextIdOfPopupBox = BitVariableHelpContextId
                    };

                    bitControl.InitializeDatagridViewData();
                    bitControl.DataChangedEvent += HandleDataChangedEvent;
                    bitControl.DisplayOnlineHelpEvent += HandleDisplayOnlineHelp;

                    tabPage.Controls.Add(bitControl);
                    internalTabControl.TabPages.Add(tabPage);
                    _variablePageControlsMap.Add(variablePageInfo.PageType, bitControl);
                }
            }
        }

        /// <summary>
        /// refresh variables in variable pages
        /// </summary>
        /// <param name="variablePages">variable pages</param>
        public void RefreshVariables(List<VariablePageInfo> variablePages)
        {
            // An empty list does nothing; a null list throws on Count.
            if (_variablePageControlsMap == null || variablePages.Count == 0)
            {
                return;
            }

            foreach (VariablePageInfo variablePageInfo in variablePages)
            {
                // Page types that were not built by InitializeVariablePages are ignored without
                // notice.
                if (_variablePageControlsMap.ContainsKey(variablePageInfo.PageType))
                {
                    _variablePageControlsMap[variablePageInfo.PageType].PageData = variablePageInfo;

                    foreach (TabPage tabPage in internalTabControl.TabPages)
                    {
                        // The unboxing cast needs every tab's Tag to hold a VariablePageType. That
                        // holds as long as tabs are only added by InitializeVariablePages.
                        if ((VariablePageType)tabPage.Tag == variablePageInfo.PageType)
                        {
                            // The null key clears the flag image. Only the key registered in the
                            // constructor shows the flag.
                            tabPage.ImageKey = variablePageInfo.Modified ? ImageKeyModifiedFlag : null;
                        }
                    }
                }
            }
        }

        private string GetTabPageTitle(VariablePageType pageType)
        {
            // Without a provider, every tab gets an empty title instead of throwing.
            if (NlsProvider == null)
            {
                return string.Empty;
            }

            switch (pageType)
            {
                case VariablePageType.Input:
                    return NlsProvider.GetNlsString("VARIABLE_EDITOR_TABBAR_TITLE_INPUT");
                case VariablePageType.Output:
                    return NlsProvider.GetNlsString("VARIABLE_EDITOR_TABBAR_TITLE_OUTPUT");
                case VariablePageType.InputBit:
                    return NlsProvider.GetNlsString("VARIABLE_EDITOR_TABBAR_TITLE_INPUTBIT");
                case VariablePageType.OutputBit:
                    return NlsProvider.GetNlsString("VARIABLE_EDITOR_TABBAR_TITLE_OUTPUTBIT");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Events from all list controls are raised again with this control as sender. The page
        /// identity is carried only in eventArgs.
        /// </summary>
        private void HandleDataChangedEvent(object sender, VariableDataChangedEventArgs eventArgs)
        {
            // With no subscriber, the change is dropped without notice.
            if (DataChangedEvent != null)
            {
                DataChangedEvent(this, eventArgs);
            }
        }

        private void HandleDisplayOnlineHelp(object sender, VariableHelpRequestEventArgs eventArgs)
        {
            if (HelpRequestEvent != null)
            {
                HelpRequestEvent(this, eventArgs);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The image list made in the constructor is not part of components, so it is disposed
            // on its own.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && internalTabControl.ImageList != null)
            {
                internalTabControl.ImageList.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.internalTabControl = new TabControl();
            this.SuspendLayout();
            // 
            // internalTabControl
            // 
            this.internalTabControl.Dock = DockStyle.Fill;
            this.internalTabControl.Location = new Point(0, 0);
            this.internalTabControl.Margin = new Padding(0);
            this.internalTabControl.Name = "internalTabControl";
            this.internalTabControl.Padding = new Point(0, 0);
            this.internalTabControl.SelectedIndex = 0;
            this.internalTabControl.Size = new Size(680, 493);
            this.internalTabControl.TabIndex = 0;
            // 
            // VariableEditorTabControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.internalTabControl);
            this.Name = "VariableEditorTabControl";
            this.Size = new Size(680, 493);
            this.ResumeLayout(false);
        }

        #endregion
    }

    /// <summary>
    /// Variable data change event args
    /// </summary>
    public class VariableDataChangedEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// variable page info
        /// </summary>
        public VariablePageInfo PageInfo { get; private set; }

        /// <summary>
        /// action id
        /// </summary>
        public ActionIds Action { get; private set; }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="variablePageInfo"></param>
        /// <param name="action"></param>
        public VariableDataChangedEventArgs(VariablePageInfo variablePageInfo, ActionIds action)
        {
            PageInfo = variablePageInfo;
            Action = action;
        }

        #endregion
    }

    /// <summary>
    /// Variable help request event args
    /// </summary>
    public class VariableHelpRequestEventArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// help context id
        /// </summary>
        public string HelpContextId { get; private set; }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="helpContextId"></param>
        public VariableHelpRequestEventArgs(string helpContextId)
        {
            HelpContextId = helpContextId;
        }

        #endregion
    }

    /// <summary>
    /// Get the variable list edit control data input by user
    /// The control may be data grid view type or listview type
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", 
        Justification = "This is required by the caller")]
    public class DisplayVariableItemInfo
    {
        #region Public Properties

        /// <summary>
        /// image of the item, used for listview
        /// </summary>
        public Image ItemImage { get; set; }

        /// <summary>
        /// item type
        /// </summary>
        public VarTypes Type { get; set; }

        /// <summary>
        /// item offset
        /// </summary>
        public uint Offset { get; set; }

        /// <summary>
        /// item position
        /// </summary>
        public uint Position { get; set; }

        /// <summary>
        /// user set plc variable name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// variable comment
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// id used for identifying a variable item
        /// if the variable type is input or output, the id refers to variable address
        /// if the variable type is input bit or output bit, the id refers to variable position and bit flag
        /// </summary>
        public string Id { get; set; }

        #endregion
    }
}
