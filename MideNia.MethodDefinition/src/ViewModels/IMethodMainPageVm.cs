using System.ComponentModel;

namespace MideNia.MethodDefinition.ViewModels
{
    /// <summary>
    /// View model of the method library page (MethodMainPage).
    /// </summary>
    public interface IMethodMainPageVm : INotifyPropertyChanged
    {
    }
}
