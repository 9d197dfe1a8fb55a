/*
 * Checks which events the delete button and the root name box send to the host. Each theory runs
 * once on a byte page and once on a bit page. First it does something that should send nothing,
 * and asserts host.Changes is still empty. Then it does the real action and asserts exactly one
 * event with the expected action, page type and data.
 */
using System.Linq;
using MELSALIO.FXM.VariableEditor.DataModel;
using Xunit;

namespace MELSALIO.FXM.VariableEditor.UI.Tests
{
    public class DeleteAndRootNameTests
    {
        /// <summary>
        /// Bit rows are numbered across the page as 8 × offset + position, so row 10 is byte 1, bit
        /// 2, which gives Id 1.2. Several byte rows of one variable still yield its Id once.
        /// </summary>
        [Theory]
        [InlineData(VariablePageType.Input, ActionIds.DeleteItem, new[] { 1, 2, 4, 5 }, new[] { 2, 3 }, "0 4")]
        [InlineData(VariablePageType.InputBit, ActionIds.Delete, new[] { 1, 3, 10 }, new[] { 3, 4 }, "0.1 1.2")]
        public void DeleteSendsEachIdOnceAndNothingForFreeRows(VariablePageType pageType, ActionIds action, int[] rows, int[] freeRows, string ids)
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                var page = host.Page(pageType);
                EditorHost.Select(page, freeRows);
                EditorHost.Click(page, "btnDel");
                Assert.Empty(host.Changes);

                EditorHost.Select(page, rows);
                EditorHost.Click(page, "btnDel");
                var change = Assert.Single(host.Changes);
                Assert.Equal(action, change.Action);
                Assert.Equal(pageType, change.PageInfo.PageType);
                // Ids are sorted before joining, so the test does not depend on the order of the
                // event's list.
                Assert.Equal(ids, string.Join(" ", change.PageInfo.Variables.Select(variable => variable.Id).OrderBy(id => id)));
            }
        }

        [Theory]
        [InlineData(VariablePageType.Input, ActionIds.UpdateDefaultRoot)]
        [InlineData(VariablePageType.InputBit, ActionIds.ModifyRootName)]
        public void LeavingTheRootNameBoxSendsOnlyAChangedName(VariablePageType pageType, ActionIds action)
        {
            using (var host = new EditorHost().Show(EditorHost.Pages()))
            {
                var page = host.Page(pageType);
                // The current text is read back and entered again. This checks that an unchanged
                // name sends nothing, whatever the default was.
                var unchanged = EditorHost.Text(page, "textNameRoot");
                EditorHost.EnterRootName(page, unchanged);
                Assert.Empty(host.Changes);

                EditorHost.EnterRootName(page, "Motor");
                var change = Assert.Single(host.Changes);
                Assert.Equal(action, change.Action);
                Assert.Equal(pageType, change.PageInfo.PageType);
                Assert.Equal("Motor", change.PageInfo.DefaultRootName.RootName);
            }
        }
    }
}
