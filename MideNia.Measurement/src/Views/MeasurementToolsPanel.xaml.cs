/*
 * Code-behind for the tools panel that follows whichever IMeasurementToolsPanelViewModel is its
 * DataContext. It shows an eye badge and a matching tooltip on the start/stop control while batch
 * computing or realtime export is active. It also shows an indeterminate progress ring on the
 * start button while that button is disabled.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using MaterialDesignThemes.Wpf;

using MideNia.Measurement.Resources;
using MideNia.Measurement.ViewModels;

namespace MideNia.Measurement.Views
{
    /// <summary>
    /// Interaction logic for MeasurementToolsPanel.xaml
    /// </summary>
    public partial class MeasurementToolsPanel : UserControl {
        /// <summary>
        /// The view model currently subscribed to; null when the DataContext is missing or of
        /// another type.
        /// </summary>
        private IMeasurementToolsPanelViewModel _viewModel;

        public MeasurementToolsPanel() {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // unsubscribe from the previous VM so its badge state stops driving the indicator
            if (_viewModel != null) {
                _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
            }

            // The as-cast yields null for any other DataContext type, and in that case no
            // subscription is made below.
            _viewModel = DataContext as IMeasurementToolsPanelViewModel;
            // Refreshes right away so the badge shows the new view model's current state without
            // waiting for a change event.
            UpdateStartStopBadge();

            if (_viewModel != null) {
                _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            }
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only the two flags that drive the badge trigger a refresh; other property changes
            // are ignored.
            if (e.PropertyName == nameof(IMeasurementToolsPanelViewModel.IsRealtimeExportActive)
                || e.PropertyName == nameof(IMeasurementToolsPanelViewModel.IsBatchComputingModeEnabled)) {
                UpdateStartStopBadge();
            }
        }

        private void UpdateStartStopBadge() {
            if (_viewModel == null) {
                return;
            }

            // The badge appears if either flag is true and is removed only when both are false.
            StartStopBadge.Badge = (_viewModel.IsBatchComputingModeEnabled || _viewModel.IsRealtimeExportActive)
                ? new PackIcon { Kind = PackIconKind.EyeCheck }
                : null;

            // When both flags are true, the tooltip joins both messages on separate lines. When
            // only one is true, it shows that message alone. When neither is true, the tooltip is
            // cleared.
            if (_viewModel.IsBatchComputingModeEnabled && _viewModel.IsRealtimeExportActive) {
                StartStopBadge.ToolTip = Strings.ComputationQueueActiveMsg + Environment.NewLine + Strings.RealtimeExportActiveMsg;
            } else if (_viewModel.IsBatchComputingModeEnabled) {
                StartStopBadge.ToolTip = Strings.ComputationQueueActiveMsg;
            } else if (_viewModel.IsRealtimeExportActive) {
                StartStopBadge.ToolTip = Strings.RealtimeExportActiveMsg;
            } else {
                StartStopBadge.ToolTip = null;
            }
        }

        private void StartButton_OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // show an indeterminate progress indicator while the button is disabled
            ButtonProgressAssist.SetValue(StartButton, -1.0);
            // Visibility and indeterminate mode both follow IsEnabled, so enabling the button
            // again hides the indicator.
            ButtonProgressAssist.SetIsIndicatorVisible(StartButton, !StartButton.IsEnabled);
            ButtonProgressAssist.SetIsIndeterminate(StartButton, !StartButton.IsEnabled);
        }
    }
}
