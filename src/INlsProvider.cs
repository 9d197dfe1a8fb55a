using System;

namespace MELSALIO.FXM.VariableEditor.UI
{
    /// <summary>
    /// Interface to provide the current Nls Language for usage outside of the native BRIVOBEX - Environment
    /// </summary>
    public interface INlsProvider
    {
        /// <summary>
        /// Returns the display text for the given key in the current language.
        /// </summary>
        string GetNlsString(string nlsKey);
    }
}
