/*
 * Hosts a VariableEditorTabControl on a visible form and drives it the way a user would. The
 * constructor makes the host the editor's text provider and appends each data-change and
 * help-request event to public lists that tests read afterwards. Pages builds a fixed sample: a
 * byte input page with two variables, a bit input page with two bits, and an empty output bit
 * page. Show has to run before Page, Select or Click, because it builds and fills the tabs; the
 * static helpers then find named child controls, select grid rows, press buttons and answer modal
 * dialogs from a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MELSALIO.FXM.VariableEditor.DataModel;
using MELSALIO.FXM.VariableEditor.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MELSALIO.FXM.VariableEditor.UI.Tests
{
    /// <summary>
    /// Plays the host: a shown form holding the tab control, texts that are their own keys, and
    /// the changes and help requests it receives.
    /// </summary>
    internal sealed class EditorHost : IDisposable, INlsProvider
    {
        public readonly Form Form = new Form { Width = 800, Height = 600 };
        public readonly VariableEditorTabControl Editor = new VariableEditorTabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// Filled by the DataChangedEvent handler in the order events are raised, so a test can
        /// check both the count and the order of changes.
        /// </summary>
        public readonly List<VariableDataChangedEventArgs> Changes = new List<VariableDataChangedEventArgs>();
        public readonly List<string> HelpIds = new List<string>();

        public EditorHost(bool privateDialogEnabled = true, IVariableNameValidator validator = null)
        {
            // The editor's texts come back as their own keys, so tests compare against key names
            // such as VARIABLE_EDITOR_TABBAR_TITLE_INPUT.
            Editor.NlsProvider = this;
            Editor.PrivateDialogEnabled = privateDialogEnabled;
            Editor.VariableNameValidator = validator;
            // Distinct byte and bit help ids let a test tell which kind of page raised a help
            // request.
            Editor.VariableHelpContextId = "byteHelp";
            Editor.BitVariableHelpContextId = "bitHelp";
            Editor.DataChangedEvent += (sender, eventArgs) => Changes.Add(eventArgs);
            Editor.HelpRequestEvent += (sender, eventArgs) => HelpIds.Add(eventArgs.HelpContextId);
            Form.Controls.Add(Editor);
            // The form is shown at once, so focus changes and tab selection in later steps act on
            // visible controls.
            Form.Show();
        }

        public string GetNlsString(string nlsKey)
        {
            return nlsKey;
        }

        /// <summary>
        /// Each call builds new lists, so a test may change the pages without touching other tests.
        /// The byte page spans 8 bytes, with an Int at offset 0 and a Dint at offset 4. The bit
        /// page spans 2 bytes, which is 16 bit rows, with bits at byte 0 bit 1 and byte 1 bit 2.
        /// The output bit page has no variables and no root name.
        /// </summary>
        public static List<VariablePageInfo> Pages()
        {
            return new List<VariablePageInfo>
            {
                new VariablePageInfo
                {
                    PageType = VariablePageType.Input, TotalSize = 8,
                    DefaultRootName = new VariableRootName { RootName = "In" },
                    Variables = new List<VariableInfo>
                    {
                        new VariableInfo { Id = "0", Name = "speed", Comment = "rpm", Type = VarTypes.Int, Offset = 0 },
                        new VariableInfo { Id = "4", Name = "count", Type = VarTypes.Dint, Offset = 4 },
                    }
                },
                new VariablePageInfo
                {
                    PageType = VariablePageType.InputBit, TotalSize = 2,
                    DefaultRootName = new VariableRootName { RootName = "Bits" },
                    Variables = new List<VariableInfo>
                    {
                        new BitVariableInfo { Id = "0.1", Name = "door", Comment = "open", Type = VarTypes.BIT, Offset = 0, Position = 1 },
                        new BitVariableInfo { Id = "1.2", Name = "lamp", Type = VarTypes.BIT, Offset = 1, Position = 2 },
                    }
                },
                new VariablePageInfo { PageType = VariablePageType.OutputBit, TotalSize = 2, Variables = new List<VariableInfo>() },
            };
        }

        public EditorHost Show(List<VariablePageInfo> pages)
        {
            // Both calls take the same list, so the filled pages match the built tabs; DoEvents
            // lets pending layout messages run before any assertion.
            Editor.InitializeVariablePages(pages);
            Editor.RefreshVariables(pages);
            Application.DoEvents();
            // Returning the host allows new EditorHost().Show(pages) inside a using statement.
            return this;
        }

        public TabControl Tabs
        {
            // The editor's inner tab control is reached by its control name.
            get { return Find<TabControl>(Editor, "internalTabControl"); }
        }

        /// <summary>
        /// Brings the page's tab to the front, as a user does, so its list control is loaded.
        /// </summary>
        public Control Page(VariablePageType pageType)
        {
            // Each tab carries its page type in Tag; Single throws if no tab, or more than one,
            // has that type.
            var tabPage = Tabs.TabPages.Cast<TabPage>().Single(page => (VariablePageType)page.Tag == pageType);
            Tabs.SelectedTab = tabPage;
            Application.DoEvents();
            // The page's list control is taken to be the tab page's first child.
            return tabPage.Controls[0];
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Passing true searches all descendants; Single makes a missing or duplicated name
            // fail the test at once, and the cast throws if the control has another type.
            return (T)parent.Controls.Find(name, true).Single();
        }

        public static DataGridView Select(Control page, params int[] rows)
        {
            var grid = Find<DataGridView>(page, "dataGridView");
            // Clearing first makes the given rows the whole selection; with no rows passed, the
            // grid ends with nothing selected.
            grid.ClearSelection();
            foreach (var row in rows)
            {
                grid.Rows[row].Selected = true;
            }
            return grid;
        }

        /// <summary>
        /// Clicks the page's button; a dialog it opens is handed to answer, which must close it.
        /// </summary>
        public static void Click(Control page, string button, Action<Form> answer = null)
        {
            // PerformClick on a button that opens a modal dialog returns only once the dialog
            // closes, so the answer has to run from timer ticks inside the dialog's message loop.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, eventArgs) =>
            {
                // Until a visible modal form appears, each tick returns and waits another 50 ms.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal && form.Visible);
                if (dialog == null)
                {
                    return;
                }
                // Stopping before answer keeps a later tick from handing the same dialog over a
                // second time.
                timer.Stop();
                answer(dialog);
            };
            // The timer starts only when answer is given, so a null answer suits only buttons that
            // open no dialog.
            if (answer != null)
            {
                timer.Start();
            }
            Find<Button>(page, button).PerformClick();
            timer.Dispose();
            Application.DoEvents();
        }

        /// <summary>
        /// A byte page and a bit page, for the rules both kinds of page share.
        /// </summary>
        public static readonly VariablePageType[] BothPageKinds = { VariablePageType.Input, VariablePageType.InputBit };

        public static void Press(Form dialog, string button)
        {
            Find<Button>(dialog, button).PerformClick();
        }

        /// <summary>
        /// Presses OK and tells whether the dialog refused to close, which leaves DialogResult
        /// at None.
        /// </summary>
        public static bool OkKeepsOpen(Form dialog)
        {
            Press(dialog, "btnOK");
            return dialog.DialogResult == DialogResult.None;
        }

        public static string Text(Control parent, string box)
        {
            // Any control type is accepted, so labels and text boxes alike can be read by name.
            return Find<Control>(parent, box).Text;
        }

        public static void Type(Control parent, string box, string text)
        {
            Find<Control>(parent, box).Text = text;
        }

        /// <summary>
        /// Types into the page's root-name box and leaves it for the grid.
        /// </summary>
        public static void EnterRootName(Control page, string rootName)
        {
            var box = Find<TextBox>(page, "textNameRoot");
            box.Focus();
            box.Text = rootName;
            // Focusing the grid takes focus off the box, and DoEvents then lets the page react to
            // the box being left.
            Find<DataGridView>(page, "dataGridView").Focus();
            Application.DoEvents();
        }

        public static string ToolTipOf(Control page)
        {
            // The list control keeps its ToolTip in a private instance field, so it is read
            // through reflection; the text returned is the one set on the grid.
            var toolTip = (ToolTip)page.GetType().GetField("toolTip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            return toolTip.GetToolTip(Find<DataGridView>(page, "dataGridView"));
        }

        /// <summary>
        /// Holds or releases Ctrl in Mono's X11 keyboard state, which Control.ModifierKeys reads.
        /// </summary>
        public static void HoldControlKey(bool down)
        {
            var assembly = typeof(Control).Assembly;
            // Mono's X11 backend keeps a static Keyboard object whose key_state_table array is
            // indexed by virtual key code.
            var keyboard = assembly.GetType("System.Windows.Forms.XplatUIX11")
                .GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var keyStates = (byte[])keyboard.GetType()
                .GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            // 0x80 marks the key as down and 0 releases it; callers release in a finally block so
            // later tests never see Ctrl still held.
            keyStates[(int)Keys.ControlKey] = (byte)(down ? 0x80 : 0);
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            // DoEvents lets the closing messages run before the next test builds its own form.
            Application.DoEvents();
        }
    }
}
