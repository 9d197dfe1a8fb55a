/*
 * Tests how the variable editor builds its tabs and fills each page's grid, using EditorHost to
 * show sample pages and act on them. They check tab titles and order, how byte variables, bit
 * variables and array elements map onto one grid row per byte or per bit, which buttons and the
 * root-name box are enabled under Readonly and without the private dialog, and that a Ctrl-click
 * leaves the row selection as it was. Tests run one at a time, because parallel test runs are
 * turned off for the assembly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MELSALIO.FXM.VariableEditor.DataModel;
using Xunit;

namespace MELSALIO.FXM.VariableEditor.UI.Tests
{
    public class PageTests
    {
        /// <summary>
        /// Returns raw cell values in row order, so empty strings and nulls stay distinct in
        /// assertions.
        /// </summary>
        private static object[] Column(DataGridView grid, string column)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[column].Value).ToArray();
        }

        [Fact]
        public void InitializeVariablePagesBuildsOneTabPerKnownPageInListOrder()
        {
            using (var host = new EditorHost())
            {
                // Type 99 is not a known page kind and gets no tab; the other four keep their list
                // order, not enum order.
                var pageTypes = new[] { VariablePageType.OutputBit, (VariablePageType)99, VariablePageType.Input, VariablePageType.InputBit, VariablePageType.Output };
                host.Editor.InitializeVariablePages(pageTypes.Select(type => new VariablePageInfo { PageType = type, TotalSize = 1 }).ToList());

                var tabs = host.Tabs.TabPages.Cast<TabPage>().ToList();
                Assert.Equal(new[] { "VARIABLE_EDITOR_TABBAR_TITLE_OUTPUTBIT", "VARIABLE_EDITOR_TABBAR_TITLE_INPUT", "VARIABLE_EDITOR_TABBAR_TITLE_INPUTBIT", "VARIABLE_EDITOR_TABBAR_TITLE_OUTPUT" },
                    tabs.Select(tab => tab.Text));
                // Bit page kinds get a BitListControl and byte page kinds a NumericListControl.
                Assert.Equal(new[] { typeof(BitListControl), typeof(NumericListControl), typeof(BitListControl), typeof(NumericListControl) },
                    tabs.Select(tab => tab.Controls[0].GetType()));

                // A second call replaces the existing tabs instead of adding to them.
                host.Editor.InitializeVariablePages(new List<VariablePageInfo> { new VariablePageInfo { PageType = VariablePageType.Output, TotalSize = 1 } });
                Assert.Equal("VARIABLE_EDITOR_TABBAR_TITLE_OUTPUT", Assert.Single(host.Tabs.TabPages.Cast<TabPage>()).Text);
            }
        }

        [Fact]
        public void RefreshVariablesShowsEachPageOnItsRows()
        {
            var pages = EditorHost.Pages();
            // Set before Show, so the flag arrives together with the pages.
            pages[1].Modified = true;
            // Unsorted, so that each page's first variable stands above offset 0.
            pages[0].Variables.Reverse();
            pages[1].Variables.Reverse();
            using (var host = new EditorHost().Show(pages))
            {
                var bytePage = host.Page(VariablePageType.Input);
                var byteGrid = EditorHost.Select(bytePage);
                // TotalSize 8 gives 8 rows. The Int at offset 0 fills rows 0 and 1, and the Dint
                // at offset 4 fills rows 4 to 7, each row carrying its variable's Id. Rows 2 and 3
                // are free, with an empty Id and the VariableSequence type; name and comment
                // appear only on a variable's first row.
                Assert.Equal(new object[] { "0", "0", "", "", "4", "4", "4", "4" }, Column(byteGrid, "Id"));
                Assert.Equal(new object[] { "speed", null, null, null, "count", null, null, null }, Column(byteGrid, "Name"));
                Assert.Equal(new object[] { "rpm", null, null, null, null, null, null, null }, Column(byteGrid, "Comment"));
                Assert.Equal(new object[] { VarTypes.Int, VarTypes.Int, VarTypes.VariableSequence, VarTypes.VariableSequence, VarTypes.Dint, VarTypes.Dint, VarTypes.Dint, VarTypes.Dint },
                    Column(byteGrid, "Type"));
                Assert.Equal("In", EditorHost.Text(bytePage, "textNameRoot"));
                // Comparing pixel edges checks that the layout leaves the buttons visible below
                // the grid.
                Assert.True(byteGrid.Bottom < EditorHost.Find<Button>(bytePage, "btnAdd").Top, "the grid covers the buttons");

                var bitPage = host.Page(VariablePageType.InputBit);
                var bitGrid = EditorHost.Select(bitPage);
                // Two bytes give 16 bit rows: door, at offset 0 and position 1, lands on row 0*8+1
                // = 1, and lamp, at offset 1 and position 2, on row 1*8+2 = 10.
                Assert.Equal(16, bitGrid.Rows.Count);
                var ids = Column(bitGrid, "Id");
                Assert.Equal(new[] { 1, 10 }, Enumerable.Range(0, 16).Where(row => (string)ids[row] != ""));
                Assert.Equal("door", bitGrid.Rows[1].Cells["Name"].Value);
                Assert.Equal("lamp", bitGrid.Rows[10].Cells["Name"].Value);
                // The Offset cell holds the byte offset as a uint, so the expected value must be
                // 1u to compare equal.
                Assert.Equal(1u, bitGrid.Rows[10].Cells["Offset"].Value);
                Assert.Equal("Bits", EditorHost.Text(bitPage, "textNameRoot"));

                // Tabs without an image key read as empty; only the modified bit page shows
                // ModifiedFlag.
                Assert.Equal(new[] { "", "ModifiedFlag", "" }, host.Tabs.TabPages.Cast<TabPage>().Select(tab => tab.ImageKey ?? ""));
            }
        }

        [Fact]
        public void ArrayElementsFollowEachOtherFromTheArraysRow()
        {
            var pages = EditorHost.Pages();
            pages[0].Variables = new List<VariableInfo>
            {
                new VariableInfo { Id = "0", Name = "levels", Comment = "mm", Type = VarTypes.Int, Offset = 0, ArrayCount = 2 },
                new VariableInfo { Id = "4", Name = "flags", Type = VarTypes.Byte, Offset = 4, ArrayCount = 3 },
            };
            using (var host = new EditorHost().Show(pages))
            {
                var grid = EditorHost.Select(host.Page(VariablePageType.Input));
                // levels is two 2-byte Ints from offset 0, filling rows 0 to 3; flags is three
                // Bytes from offset 4, filling rows 4 to 6; row 7 is free. The first element's row
                // shows [0] before the name, and each later element's first row shows only its
                // index.
                Assert.Equal(new object[] { "0", "0", "0", "0", "4", "4", "4", "" }, Column(grid, "Id"));
                Assert.Equal(new object[] { "[0]levels", null, "[1]", null, "[0]flags", "[1]", "[2]", null }, Column(grid, "Name"));
                Assert.Equal("mm", grid.Rows[0].Cells["Comment"].Value);
            }
        }

        [Fact]
        public void ReadonlyTurnsBothPagesOffUntilCleared()
        {
            // Order matches the expected Enabled arrays below.
            var buttonsAndBox = new[] { "btnAdd", "btnDel", "btnEdit", "textNameRoot" };
            using (var host = new EditorHost())
            {
                // The first pass sets Readonly before the pages are built, the others on built pages.
                foreach (var isReadonly in new[] { true, false, true })
                {
                    // The first true comes before any tab exists, so it tests Readonly on pages
                    // built afterwards; the later false and true act on pages already shown.
                    host.Editor.Readonly = isReadonly;
                    if (host.Tabs.TabCount == 0)
                    {
                        host.Show(EditorHost.Pages());
                    }
                    foreach (var pageType in EditorHost.BothPageKinds)
                    {
                        var page = host.Page(pageType);
                        // Row 1 is taken on both pages, being speed's second byte and the door
                        // bit, so when editable only Add stays off.
                        EditorHost.Select(page, 1);
                        Assert.Equal(isReadonly ? new[] { false, false, false, false } : new[] { false, true, true, true },
                            buttonsAndBox.Select(name => EditorHost.Find<Control>(page, name).Enabled));
                    }
                }
            }
        }

        [Fact]
        public void WithoutPrivateDialogAddAndEditStayOff()
        {
            using (var host = new EditorHost(privateDialogEnabled: false).Show(EditorHost.Pages()))
            {
                foreach (var pageType in EditorHost.BothPageKinds)
                {
                    var page = host.Page(pageType);
                    // Row 3 is free on both pages, being byte 3 and bit 3 of byte 0, which is
                    // where Add would otherwise apply.
                    EditorHost.Select(page, 3);
                    Assert.False(EditorHost.Find<Button>(page, "btnAdd").Enabled);
                    EditorHost.Select(page, 1);
                    Assert.False(EditorHost.Find<Button>(page, "btnEdit").Enabled);
                    Assert.True(EditorHost.Find<Button>(page, "btnDel").Enabled);
                    Assert.Equal("VARIABLE_EDITOR_TOOLTIP_PRIVATE_DIALOG_NOT_ALLOWED", EditorHost.ToolTipOf(page));
                }
            }
        }

        [Fact]
        public void ControlClickLeavesTheSelection()
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                var grid = EditorHost.Select(host.Page(VariablePageType.Input), 2);
                // Column 1 of row 5, a row that belongs to count.
                var cell = grid.GetCellDisplayRectangle(1, 5, false);
                // OnMouseDown is protected, so it is called through reflection with a point 2
                // pixels inside the cell.
                var onMouseDown = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
                // MouseEventArgs carries no modifier keys, so Ctrl is held through the X11 key
                // table instead.
                EditorHost.HoldControlKey(true);
                try
                {
                    onMouseDown.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0) });
                }
                finally
                {
                    EditorHost.HoldControlKey(false);
                }
                // Only row 2 stays selected: the Ctrl-click on row 5 neither adds that row nor
                // clears the earlier one.
                Assert.Equal(2, Assert.Single(grid.SelectedRows.Cast<DataGridViewRow>()).Index);
            }
        }
    }
}
