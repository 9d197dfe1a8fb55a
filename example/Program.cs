/*
 * Runs a window that hosts the variable editor and keeps the page data the editor shows. HostForm
 * gives the editor its texts, name check and four pages, then listens for DataChangedEvent. Each
 * event is applied to HostForm's own page list, and that whole list is sent back through
 * RefreshVariables, so the list stays the single copy of the data. EnglishTexts answers text
 * lookups from a fixed table. NameValidator decides which names the dialogs accept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MELSALIO.FXM.VariableEditor.DataModel;
using MELSALIO.FXM.VariableEditor.UI;

namespace MELSALIO.FXM.VariableEditor.Example
{
    /// <summary>
    /// A host program for the variable editor: it gives the texts, the name check and the pages,
    /// and applies each change the editor reports.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Windows Forms controls rely on COM features, such as drag and drop and common dialogs,
        /// that need a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Blocks and pumps window messages until HostForm is closed.
            Application.Run(new HostForm());
        }
    }

    internal sealed class EnglishTexts : INlsProvider
    {
        /// <summary>
        /// Keys are matched exactly, case included, because the dictionary uses the default string
        /// comparer. The mixed-case suffixes such as _Bit and _Edit must be written as shown.
        /// </summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "VARIABLE_EDITOR_TABBAR_TITLE_INPUT", "Input" },
            { "VARIABLE_EDITOR_TABBAR_TITLE_OUTPUT", "Output" },
            { "VARIABLE_EDITOR_TABBAR_TITLE_INPUTBIT", "Input bits" },
            { "VARIABLE_EDITOR_TABBAR_TITLE_OUTPUTBIT", "Output bits" },
            { "VARIABLE_EDITOR_BUTTON_ADD", "Add variable(s)" },
            { "VARIABLE_EDITOR_BUTTON_DELETE", "Delete variable(s)" },
            { "VARIABLE_EDITOR_BUTTON_EDIT", "Edit variable" },
            { "VARIABLE_EDITOR_BUTTON_OK", "OK" },
            { "VARIABLE_EDITOR_BUTTON_CANCEL", "Cancel" },
            { "VARIABLE_EDITOR_BUTTON_HELP", "Help" },
            { "VARIABLE_EDITOR_COLUMN_HEADER_TYPE", "Type" },
            { "VARIABLE_EDITOR_COLUMN_HEADER_OFFSET", "Offset" },
            { "VARIABLE_EDITOR_COLUMN_HEADER_POSITION", "Bit" },
            { "VARIABLE_EDITOR_COLUMN_HEADER_NAME", "Name" },
            { "VARIABLE_EDITOR_COLUMN_HEADER_COMMENT", "Comment" },
            { "VARIABLE_EDITOR_GROUPBOX_TITLE", "Default root name" },
            { "VARIABLE_EDITOR_LABEL_START_OFFSET", "Start offset:" },
            { "VARIABLE_EDITOR_LABEL_POSITION", "Bit:" },
            { "VARIABLE_EDITOR_LABEL_SIZE_Bit", "Size (bits):" },
            { "VARIABLE_EDITOR_LABEL_SIZE_Byte", "Size (bytes):" },
            { "VARIABLE_EDITOR_LABEL_TYPE", "Type:" },
            { "VARIABLE_EDITOR_LABEL_NAME", "Name:" },
            { "VARIABLE_EDITOR_LABEL_COMMENT", "Comment:" },
            { "VARIABLE_EDITOR_FORM_TITLE_NUMERIC_POPUP_ADD", "Add variable" },
            { "VARIABLE_EDITOR_FORM_TITLE_NUMERIC_POPUP_Edit", "Edit variable" },
            { "VARIABLE_EDITOR_FORM_TITLE_BIT_POPUP_ADD", "Add bit variables" },
            { "VARIABLE_EDITOR_FORM_TITLE_BIT_POPUP_Edit", "Edit bit variable" },
            { "VARIABLE_EDITOR_TOOLTIP_NUMERIC_LIST", "Select free bytes to add a variable, or a variable's bytes to edit or delete it." },
            { "VARIABLE_EDITOR_TOOLTIP_BIT_LIST", "Select free bits to add variables, or a bit variable to edit or delete it." },
            { "VARIABLE_EDITOR_TOOLTIP_PRIVATE_DIALOG_NOT_ALLOWED", "Adding and editing are not allowed here." },
        };

        public string GetNlsString(string nlsKey)
        {
            // Every key the editor asks for must be in Texts, because the indexer throws
            // KeyNotFoundException on a missing key rather than falling back.
            return Texts[nlsKey];
        }
    }

    internal sealed class NameValidator : IVariableNameValidator
    {
        public bool IsNameValid(string variableName)
        {
            // A name must start with an ASCII letter and go on with letters, digits or
            // underscores. Speed_1 passes, while 1Speed and Start-1 fail, and the empty string
            // fails because the first letter is required.
            return Regex.IsMatch(variableName, "^[A-Za-z][A-Za-z0-9_]*$");
        }
    }

    internal sealed class HostForm : Form
    {
        private readonly VariableEditorTabControl _editor;

        /// <summary>
        /// Holds one page per VariablePageType, which HandleDataChanged relies on when it finds a
        /// page with Single. The Ids follow the rule HandleDataChanged uses: the offset for byte
        /// variables and offset.position for bits. Levels, an Int array of 3 at offset 8, covers
        /// bytes 8 to 13 at 2 bytes each. Each bit page is 2 bytes, which is 16 bits.
        /// </summary>
        private readonly List<VariablePageInfo> _pages = new List<VariablePageInfo>
        {
            Page(VariablePageType.Input, 16, "In",
                new VariableInfo { Id = "0", Name = "Speed", Comment = "rpm", Type = VarTypes.Int, Offset = 0 },
                new VariableInfo { Id = "4", Name = "Count", Type = VarTypes.Dint, Offset = 4 },
                new VariableInfo { Id = "8", Name = "Levels", Comment = "mm", Type = VarTypes.Int, Offset = 8, ArrayCount = 3 }),
            Page(VariablePageType.Output, 16, "Out",
                new VariableInfo { Id = "2", Name = "Lamp", Type = VarTypes.Byte, Offset = 2 },
                new VariableInfo { Id = "4", Name = "Setpoint", Type = VarTypes.Real, Offset = 4 }),
            Page(VariablePageType.InputBit, 2, "Sensor",
                new BitVariableInfo { Id = "0.0", Name = "Start", Type = VarTypes.BIT, Offset = 0, Position = 0 },
                new BitVariableInfo { Id = "1.3", Name = "Stop", Comment = "emergency", Type = VarTypes.BIT, Offset = 1, Position = 3 }),
            Page(VariablePageType.OutputBit, 2, "Valve",
                new BitVariableInfo { Id = "1.5", Name = "Valve", Type = VarTypes.BIT, Offset = 1, Position = 5 }),
        };

        public HostForm()
        {
            Text = "Variable editor example";
            ClientSize = new Size(800, 560);
            // The texts, validator and help ids are set here, before the pages are loaded at the
            // end of the constructor.
            _editor = new VariableEditorTabControl
            {
                Dock = DockStyle.Fill,
                NlsProvider = new EnglishTexts(),
                VariableNameValidator = new NameValidator(),
                PrivateDialogEnabled = true,
                VariableHelpContextId = "VARIABLE_EDITOR_HELP",
                BitVariableHelpContextId = "BIT_VARIABLE_EDITOR_HELP"
            };
            // Shows whichever help id the editor or its dialogs ask for, in a box titled with the
            // form's caption.
            _editor.HelpRequestEvent += (sender, eventArgs) => MessageBox.Show("Help context id: " + eventArgs.HelpContextId, Text);
            _editor.DataChangedEvent += HandleDataChanged;
            Controls.Add(_editor);

            // The pages are set up first and then filled. Both calls get the same list, which
            // HandleDataChanged later changes and sends again.
            _editor.InitializeVariablePages(_pages);
            _editor.RefreshVariables(_pages);
        }

        /// <summary>
        /// ToList copies the params array into a List that HandleDataChanged can grow with Add and
        /// shrink with RemoveAll. Bit variables can be passed here because BitVariableInfo derives
        /// from VariableInfo.
        /// </summary>
        private static VariablePageInfo Page(VariablePageType pageType, uint totalSize, string rootName, params VariableInfo[] variables)
        {
            return new VariablePageInfo
            {
                PageType = pageType,
                TotalSize = totalSize,
                DefaultRootName = new VariableRootName { RootName = rootName },
                Variables = variables.ToList()
            };
        }

        /// <summary>
        /// Applies one reported change to the matching page of _pages, then sends all pages back to
        /// the editor. Each case joins a byte page action with its bit page counterpart.
        /// </summary>
        private void HandleDataChanged(object sender, VariableDataChangedEventArgs eventArgs)
        {
            // Single throws if _pages holds no page, or more than one, of the event's type.
            var page = _pages.Single(candidate => candidate.PageType == eventArgs.PageInfo.PageType);
            // A null list counts as empty, so the loops and Any below run over nothing.
            var changed = eventArgs.PageInfo.Variables ?? new List<VariableInfo>();
            switch (eventArgs.Action)
            {
                case ActionIds.AddItem:
                case ActionIds.Add:
                    foreach (var variable in changed)
                    {
                        var bitVariable = variable as BitVariableInfo;
                        // The Id is built from where the variable sits, in invariant culture. A
                        // byte variable at offset 8 gets 8, and a bit at offset 1, position 3 gets
                        // 1.3. These are the Ids that the edit and delete cases look up.
                        variable.Id = bitVariable == null
                            ? variable.Offset.ToString(CultureInfo.InvariantCulture)
                            : string.Format(CultureInfo.InvariantCulture, "{0}.{1}", bitVariable.Offset, bitVariable.Position);
                        page.Variables.Add(variable);
                    }
                    break;
                case ActionIds.EditItem:
                case ActionIds.Modify:
                    foreach (var variable in changed)
                    {
                        // Single throws unless exactly one variable on the page has this Id. Only
                        // Name and Comment are copied, so type, offset and array size stay as they
                        // were.
                        var own = page.Variables.Single(candidate => candidate.Id == variable.Id);
                        own.Name = variable.Name;
                        own.Comment = variable.Comment;
                    }
                    break;
                case ActionIds.DeleteItem:
                case ActionIds.Delete:
                    // Removes each page variable whose Id appears in the event. An Id listed twice
                    // still removes that variable only once.
                    page.Variables.RemoveAll(own => changed.Any(variable => variable.Id == own.Id));
                    break;
                case ActionIds.UpdateDefaultRoot:
                case ActionIds.ModifyRootName:
                    // A fresh root name object, marked Modified, replaces the old one.
                    page.DefaultRootName = new VariableRootName { RootName = eventArgs.PageInfo.DefaultRootName.RootName, Modified = true };
                    break;
            }
            // Both flags are set after any action. The refresh then sends every page, not only the
            // changed one.
            page.Modified = true;
            page.VariablesModified = true;
            _editor.RefreshVariables(_pages);
        }
    }
}
