/*
 * Selects the open method's correspondence-finding mode; only FindingMode is settable, while
 * IsPlanarModeSelected and Tooltip are read-only for binding.
 */
using System.ComponentModel;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Measurement.ViewModels
{
    public interface ICorrespondenceFindingModeSelectorViewModel : IMethodSpecificViewModel, INotifyPropertyChanged
    {
        CorrespondenceFindingModeDto FindingMode { get; set; }
        bool IsPlanarModeSelected { get; }
        string Tooltip { get; }
    }
}
