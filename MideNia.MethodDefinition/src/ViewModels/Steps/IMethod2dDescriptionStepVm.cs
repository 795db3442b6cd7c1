/*
 * Empty specialization of the description step contract; it declares no members.
 */
namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IMethod2dDescriptionStepVm : IMethodDescriptionStepVm
    {
    }
}
