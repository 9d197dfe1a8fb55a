namespace MELSALIO.FXM.VariableEditor.DataModel
{
    /// <summary>
    /// Data type of a variable; VariableSequence marks a free byte row of a byte page.
    /// </summary>
    public enum VarTypes
    {
        BIT,
        Byte,
        String,
        Int,
        Uint,
        Dint,
        Udint,
        Real,
        Time,
        Free,
        VariableSequence
    }
}
