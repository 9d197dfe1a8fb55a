/*
 * Holds a page's default root name and whether it was changed.
 */
namespace MELSALIO.FXM.VariableEditor.DataModel
{
    public class VariableRootName
    {
        public string RootName { get; set; }
        public bool Modified { get; set; }
    }
}
