/*
 * Delegate types for the editor's events: changes to variable data and requests for online help.
 */
namespace MELSALIO.FXM.VariableEditor.UI
{
    public static class Delegates
    {
        public delegate void VariableDataChangedHandler(object sender, VariableDataChangedEventArgs eventArgs);

        public delegate void OnlineHelpRequestHandler(object sender, VariableHelpRequestEventArgs eventArgs);

    }
}
