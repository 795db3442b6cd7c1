/*
 * Method-specific, bindable editor of custom values that saves its edits through the asynchronous
 * SaveChanges.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.Common.Scripts.ViewModels
{
    public interface ICustomValuesEditorViewModel : IMethodSpecificViewModel, INotifyPropertyChanged
    {
        Task SaveChanges();
    }
}
