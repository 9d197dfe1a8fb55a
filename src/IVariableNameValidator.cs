/*
 * Lets the host approve a variable name before the bit dialog accepts it.
 */
namespace MELSALIO.FXM.VariableEditor.UI
{
    public interface IVariableNameValidator
    {
        bool IsNameValid(string variableName);
    }
}
