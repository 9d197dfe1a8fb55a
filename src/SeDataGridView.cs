/*
 * A DataGridView that ignores mouse presses while Control is held, so Ctrl+click leaves the
 * selection unchanged.
 */
using System.Windows.Forms;

namespace MELSALIO.FXM.VariableEditor.UI
{
    public class SeDataGridView : DataGridView
    {
        #region override
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if ((ModifierKeys & Keys.Control) == Keys.Control)
                return;

            base.OnMouseDown(e);
        }
        #endregion
    }
}
