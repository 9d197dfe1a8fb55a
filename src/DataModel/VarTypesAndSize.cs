using System.Collections.Generic;

namespace MELSALIO.FXM.VariableEditor.DataModel
{
    public static class VarTypesAndSize
    {
        /// <summary>
        /// Size in bytes of each type that a byte page holds.
        /// </summary>
        public static readonly Dictionary<VarTypes, uint> VarTypeAndSizeMap = new Dictionary<VarTypes, uint>
        {
            { VarTypes.Byte, 1 },
            { VarTypes.String, 1 },
            { VarTypes.Int, 2 },
            { VarTypes.Uint, 2 },
            { VarTypes.Dint, 4 },
            { VarTypes.Udint, 4 },
            { VarTypes.Real, 4 },
            { VarTypes.Time, 4 },
            { VarTypes.Free, 1 },
        };
    }
}
