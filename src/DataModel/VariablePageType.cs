/*
 * The four kinds of page: input and output, each as bytes or bits.
 */
namespace MELSALIO.FXM.VariableEditor.DataModel
{
    public enum VariablePageType
    {
        Input,
        Output,
        InputBit,
        OutputBit
    }
}
