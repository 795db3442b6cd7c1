/*
 * Keeps the selected calibration visible. Once the control loads, it subscribes to the view
 * model's PropertyChanged and scrolls the list to each new selection.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels;


namespace MideNia.Calibration.Views;

public partial class CalibrationsOverview : UserControl {
    ICalibrationsOverviewVm _viewModel;

    public CalibrationsOverview() {
        InitializeComponent();
        this.Loaded += this.OnLoaded;
    }

    void OnLoaded(object sender, RoutedEventArgs e) {
        // The DataContext must already be an ICalibrationsOverviewVm when Loaded fires, otherwise
        // the cast fails.
        _viewModel = (ICalibrationsOverviewVm)this.DataContext;
        _viewModel.PropertyChanged += this.ViewModelOnPropertyChanged;
    }

    void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
        if (e.PropertyName != nameof(ICalibrationsOverviewVm.SelectedCalibration))
            return;

        // A null selection leaves the scroll position unchanged.
        if (_viewModel.SelectedCalibration is not null)
            this.CalibrationsCollection.ScrollIntoView(_viewModel.SelectedCalibration);
    }

}
