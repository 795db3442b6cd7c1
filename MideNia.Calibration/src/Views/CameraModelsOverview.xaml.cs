/*
 * Keeps the selected camera model visible. On load it subscribes to the view model's
 * PropertyChanged and scrolls the list to each new selection.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels;


namespace MideNia.Calibration.Views;

public partial class CameraModelsOverview : UserControl {
    ICameraModelsOverviewVm _viewModel;

    public CameraModelsOverview() {
        InitializeComponent();
        this.Loaded += OnLoaded;
    }

    void OnLoaded(object sender, RoutedEventArgs e) {
        // The DataContext must be an ICameraModelsOverviewVm by the time Loaded fires, otherwise
        // the cast fails.
        _viewModel = (ICameraModelsOverviewVm)this.DataContext;
        _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
    }

    void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName != nameof(ICameraModelsOverviewVm.SelectedCameraModel)) return;
        // A null selection leaves the scroll position unchanged.
        if (_viewModel.SelectedCameraModel is not null)
            this.CameraModelsCollection.ScrollIntoView(_viewModel.SelectedCameraModel);
    }

}
