/*
 * Contract for a method-list tab view model that raises property change notifications, holds the
 * method list and current selection, and refreshes the whole list or single entries.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Privenex.Application.Requests.Common.Dtos;

namespace MideNia.MethodDefinition.ViewModels
{
    public interface IMethodTabVm : INotifyPropertyChanged
    {
        bool IsIn3dMode { get; set; }
        FileInfoDto SelectedMethod { get; set; }
        ObservableCollection<FileInfoDto> MethodList { get; }

        void RefreshMethodList(string methodId = null);
        void RefreshSelectedMethodListItem(bool queryRecordSizes);
        void RefreshMethodListItem(string methodId, bool queryRecordSizes);
    }
}
