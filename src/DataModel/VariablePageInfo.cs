/*
 * Describes one editor page: its kind, byte size, variables, default root name and change flags.
 */
using System.Collections.Generic;

namespace MELSALIO.FXM.VariableEditor.DataModel
{
    public class VariablePageInfo
    {
        public VariablePageType PageType { get; set; }

        /// <summary>
        /// Size of the page in bytes.
        /// </summary>
        public uint TotalSize { get; set; }

        public List<VariableInfo> Variables { get; set; }
        public VariableRootName DefaultRootName { get; set; }
        /// <summary>
        /// The example host sets this flag and Modified to true after every reported change.
        /// </summary>
        public bool VariablesModified { get; set; }
        public bool Modified { get; set; }
    }
}
