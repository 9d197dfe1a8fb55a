namespace MELSALIO.FXM.VariableEditor.DataModel
{
    public class VariableInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
        public uint Offset { get; set; }
        public VarTypes Type { get; set; }

        /// <summary>
        /// Number of elements of an array; 0 for a single variable.
        /// </summary>
        public uint ArrayCount { get; set; }
    }
}
