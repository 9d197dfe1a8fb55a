namespace MELSALIO.FXM.VariableEditor.DataModel
{
    /// <summary>
    /// What a DataChangedEvent reports: the first four come from bit pages, the others from byte
    /// pages.
    /// </summary>
    public enum ActionIds
    {
        Add,
        Modify,
        Delete,
        ModifyRootName,
        AddItem,
        EditItem,
        DeleteItem,
        UpdateDefaultRoot
    }
}
