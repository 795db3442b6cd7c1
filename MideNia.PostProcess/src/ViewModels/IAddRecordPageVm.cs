/*
 * Declares no members, so any class can implement it by type alone.
 */
namespace MideNia.PostProcess.ViewModels
{
    public interface IAddRecordPageVm
    {
    }
}
