namespace MELSALIO.FXM.VariableEditor.DataModel
{
    public class BitVariableInfo : VariableInfo
    {
        /// <summary>
        /// Bit position inside the byte at Offset, 0 to 7.
        /// </summary>
        public uint Position { get; set; }
    }
}
