/*
 * Extends the method tab contract with a selected record and results, a post-processing command
 * and a call to update preview images.
 */
using System.Windows.Input;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.MethodDefinition.ViewModels
{
    public interface IOfflineMethodsOverviewVm : IMethodTabVm
    {
        FileInfoDto SelectedRecord { get; set; }
        MethodResultsInfoDto SelectedResults { get; set; }

        ICommand PostProcessMethodCommand { get; }

        void UpdatePreviewImages();
    }
}
