/*
 * Drives the add and edit dialogs through the editor and checks what reaches the host. Each test
 * shows the editor on a fresh set of pages, selects rows and clicks a page button. It works the
 * dialog inside the callback given to Click, then inspects host.Changes, the events recorded in
 * order. Bit rows are numbered as 8 × offset + position, so row 8 is byte 1, bit 0. SingleChange
 * asserts exactly one event of the expected action and page, and returns it.
 */
using System.Linq;
using System.Windows.Forms;
using MELSALIO.FXM.VariableEditor.DataModel;
using Xunit;

namespace MELSALIO.FXM.VariableEditor.UI.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Fails when no event, or more than one, has been recorded, so each caller also proves
        /// that nothing else was sent.
        /// </summary>
        private static VariableDataChangedEventArgs SingleChange(EditorHost host, ActionIds action, VariablePageType pageType)
        {
            var change = Assert.Single(host.Changes);
            Assert.Equal(action, change.Action);
            Assert.Equal(pageType, change.PageInfo.PageType);
            return change;
        }

        [Fact]
        public void BytePageAddSendsTheChosenVariable()
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                var page = host.Page(VariablePageType.Input);
                // Rows are given out of order, yet the dialog shows the lowest byte, 2, as the
                // offset and 2 as the size. The proposed name is the page's root name, In.
                EditorHost.Select(page, 3, 2);
                string[] shown = null;
                EditorHost.Click(page, "btnAdd", dialog =>
                {
                    shown = new[] { "textOffset", "textSize", "textName" }.Select(box => EditorHost.Text(dialog, box)).ToArray();
                    EditorHost.Find<ComboBox>(dialog, "comboType").SelectedItem = VarTypes.Int;
                    EditorHost.Type(dialog, "textComment", "new");
                    EditorHost.Press(dialog, "btnOK");
                });

                Assert.Equal(new[] { "2", "2", "In" }, shown);
                var added = Assert.Single(SingleChange(host, ActionIds.AddItem, VariablePageType.Input).PageInfo.Variables);
                // Two Int bytes hold exactly one element, so ArrayCount is 0. Offset and
                // ArrayCount are compared as uint, hence 2u and 0u.
                Assert.Equal(new object[] { 2u, VarTypes.Int, "In", "new", 0u }, new object[] { added.Offset, added.Type, added.Name, added.Comment, added.ArrayCount });
            }
        }

        [Fact]
        public void BytePopupMakesArraysAndRefusesTooSmallSelections()
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                var page = host.Page(VariablePageType.Input);
                // One byte cannot hold a 4-byte Dint, so OK is refused and the dialog stays open.
                // Cancel then sends nothing.
                EditorHost.Select(page, 2);
                var stayedOpen = false;
                EditorHost.Click(page, "btnAdd", dialog =>
                {
                    EditorHost.Find<ComboBox>(dialog, "comboType").SelectedItem = VarTypes.Dint;
                    stayedOpen = EditorHost.OkKeepsOpen(dialog);
                    EditorHost.Press(dialog, "btnCancel");
                });
                Assert.True(stayedOpen);
                Assert.Empty(host.Changes);

                // Two bytes of 1-byte Byte give 2 / 1 = 2 elements, which is an array with
                // ArrayCount 2.
                EditorHost.Select(page, 2, 3);
                EditorHost.Click(page, "btnAdd", dialog =>
                {
                    EditorHost.Find<ComboBox>(dialog, "comboType").SelectedItem = VarTypes.Byte;
                    EditorHost.Press(dialog, "btnOK");
                });
                var added = Assert.Single(SingleChange(host, ActionIds.AddItem, VariablePageType.Input).PageInfo.Variables);
                Assert.Equal(VarTypes.Byte, added.Type);
                Assert.Equal(2u, added.ArrayCount);
            }
        }

        [Fact]
        public void BytePageEditSendsTheChangedVariable()
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                var page = host.Page(VariablePageType.Input);
                // Selecting both bytes of the Int at offset 0 picks that variable for editing. The
                // dialog then shows its current name and comment, with the type locked.
                EditorHost.Select(page, 0, 1);
                string[] shown = null;
                var typeFixed = false;
                EditorHost.Click(page, "btnEdit", dialog =>
                {
                    shown = new[] { "textName", "textComment" }.Select(box => EditorHost.Text(dialog, box)).ToArray();
                    var type = EditorHost.Find<ComboBox>(dialog, "comboType");
                    typeFixed = !type.Enabled && VarTypes.Int.Equals(type.SelectedItem);
                    EditorHost.Type(dialog, "textName", "velocity");
                    EditorHost.Press(dialog, "btnOK");
                });

                Assert.Equal(new[] { "speed", "rpm" }, shown);
                Assert.True(typeFixed);
                var edited = Assert.Single(SingleChange(host, ActionIds.EditItem, VariablePageType.Input).PageInfo.Variables);
                // The Id stays 0 and only the name changes. The comment comes back as it was.
                Assert.Equal(new[] { "0", "velocity", "rpm" }, new[] { edited.Id, edited.Name, edited.Comment });
            }
        }

        [Fact]
        public void BitPageAddSendsConsecutiveBitsIntoTheNextByte()
        {
            var pages = EditorHost.Pages();
            // The proposed name is the root name plus a page suffix. Out on the output bit page
            // becomes Out_QX, and the input bit page proposes Bits_IX.
            pages[2].DefaultRootName = new VariableRootName { RootName = "Out" };
            using (var host = new EditorHost().Show(pages))
            {
                var page = host.Page(VariablePageType.InputBit);
                EditorHost.Select(page);
                // With no rows selected, Add is disabled.
                Assert.False(EditorHost.Find<Button>(page, "btnAdd").Enabled);
                // Rows 6 to 8 start at byte 0, bit 6 and span 3 bits. Each added bit is named with
                // its row number, so 1.0 becomes Bits_IX8.
                EditorHost.Select(page, 8, 7, 6);
                string[] shown = null;
                EditorHost.Click(page, "btnAdd", dialog =>
                {
                    shown = new[] { "textOffset", "textPosition", "textSize", "textName" }.Select(box => EditorHost.Text(dialog, box)).ToArray();
                    EditorHost.Press(dialog, "btnOK");
                });

                Assert.Equal(new[] { "0", "6", "3", "Bits_IX" }, shown);
                var added = SingleChange(host, ActionIds.Add, VariablePageType.InputBit).PageInfo.Variables.Cast<BitVariableInfo>();
                Assert.Equal(new[] { "0.6 Bits_IX6", "0.7 Bits_IX7", "1.0 Bits_IX8" }, added.Select(bit => bit.Offset + "." + bit.Position + " " + bit.Name));

                var outputPage = host.Page(VariablePageType.OutputBit);
                EditorHost.Select(outputPage, 0);
                string proposed = null;
                EditorHost.Click(outputPage, "btnAdd", dialog =>
                {
                    proposed = EditorHost.Text(dialog, "textName");
                    EditorHost.Press(dialog, "btnCancel");
                });
                Assert.Equal("Out_QX", proposed);
            }
        }

        [Fact]
        public void BitPageEditSendsTheChangedBit()
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                var page = host.Page(VariablePageType.InputBit);
                // Row 1 is byte 0, bit 1. Editing it sends Modify with the Id unchanged and only
                // the comment replaced.
                EditorHost.Select(page, 1);
                string[] shown = null;
                EditorHost.Click(page, "btnEdit", dialog =>
                {
                    shown = new[] { "textName", "textComment" }.Select(box => EditorHost.Text(dialog, box)).ToArray();
                    EditorHost.Type(dialog, "textComment", "closed");
                    EditorHost.Press(dialog, "btnOK");
                });

                Assert.Equal(new[] { "door", "open" }, shown);
                var edited = Assert.Single(SingleChange(host, ActionIds.Modify, VariablePageType.InputBit).PageInfo.Variables);
                Assert.Equal(new[] { "0.1", "door", "closed" }, new[] { edited.Id, edited.Name, edited.Comment });
            }
        }

        [Fact]
        public void EmptyNameKeepsEitherPopupOpenWithNoResult()
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                // BothPageKinds holds a byte page and a bit page. The later assertions show the
                // byte page comes first.
                foreach (var pageType in EditorHost.BothPageKinds)
                {
                    var page = host.Page(pageType);
                    EditorHost.Select(page, 3);
                    var stayedOpen = false;
                    EditorHost.Click(page, "btnAdd", dialog =>
                    {
                        EditorHost.Type(dialog, "textName", "");
                        stayedOpen = EditorHost.OkKeepsOpen(dialog);
                        EditorHost.Press(dialog, "btnCancel");
                    });
                    // The empty name is refused in both dialogs, and no event reaches the host.
                    Assert.True(stayedOpen);
                }
                Assert.Empty(host.Changes);
            }
        }

        /// <summary>
        /// Refuses any name containing a space.
        /// </summary>
        private sealed class NoSpacesValidator : IVariableNameValidator
        {
            public bool IsNameValid(string variableName)
            {
                return !variableName.Contains(" ");
            }
        }

        [Fact]
        public void HostValidatorKeepsEitherPopupOpenOnARefusedName()
        {
            using (var host = new EditorHost(validator: new NoSpacesValidator()).Show(EditorHost.Pages()))
            {
                foreach (var pageType in EditorHost.BothPageKinds)
                {
                    var page = host.Page(pageType);
                    EditorHost.Select(page, 3);
                    var stayedOpen = false;
                    EditorHost.Click(page, "btnAdd", dialog =>
                    {
                        EditorHost.Type(dialog, "textName", "bad name");
                        stayedOpen = EditorHost.OkKeepsOpen(dialog);
                        // After a refused name, a valid one is accepted in the same dialog without
                        // reopening it.
                        EditorHost.Type(dialog, "textName", "good_name");
                        EditorHost.Press(dialog, "btnOK");
                    });
                    Assert.True(stayedOpen);
                }
                // Exactly one add per page: AddItem from the byte page, then Add from the bit
                // page.
                Assert.Equal(new[] { ActionIds.AddItem, ActionIds.Add }, host.Changes.Select(change => change.Action).ToArray());
            }
        }

        [Fact]
        public void HelpInEitherPopupAsksForThePagesHelpId()
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                foreach (var pageType in EditorHost.BothPageKinds)
                {
                    var page = host.Page(pageType);
                    EditorHost.Select(page, 3);
                    EditorHost.Click(page, "btnAdd", dialog =>
                    {
                        EditorHost.Press(dialog, "btnHelp");
                        EditorHost.Press(dialog, "btnCancel");
                    });
                }
                // Each popup asks for its own page's help id, recorded in the order the pages were
                // visited.
                Assert.Equal(new[] { "byteHelp", "bitHelp" }, host.HelpIds);
            }
        }
    }
}
