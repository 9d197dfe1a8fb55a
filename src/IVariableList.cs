/*
 * Contract for a view of one variable page, with its page type, total size and read-only flag,
 * that rebuilds its grid data on request.
 */
using MELSALIO.FXM.VariableEditor.DataModel;

namespace MELSALIO.FXM.VariableEditor.UI
{
    public interface IVariableList
    {
        VariablePageInfo PageData { get; set; }
        uint TotalSize { get; set; }
        VariablePageType PageType { get; set; }
        bool Readonly { get; set; }
        bool PrivateDialogEnabled { get; set; }
        void InitializeDatagridViewData();
    }
}
