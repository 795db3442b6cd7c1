/*
 * Configuration step view that focuses the method name box on load and passes a single dropped
 * file to the view model as a camera preview. It also re-measures the preview list whenever the
 * view model reports a preview removed.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MideNia.PostProcess.ViewModels.Steps;

namespace MideNia.PostProcess.Views.Steps
{
    /// <summary>
    /// Interaction logic for OfflineMethodConfigurationStep.xaml
    /// </summary>
    public partial class OfflineMethodConfigurationStep
    {
        private readonly IOfflineMethodConfigurationStepVmLegacy _viewModel;

        public OfflineMethodConfigurationStep(IOfflineMethodConfigurationStepVmLegacy vm)
        {
            InitializeComponent();

            DataContext = vm;
            _viewModel = vm;
            // Subscribing on Loaded and unsubscribing on Unloaded keeps one handler per visible
            // lifetime, so reloading the control does not stack handlers.
            Loaded += (s, e) =>
            {
                MethodNameTextBox.Focus();
                vm.CameraPreviewRemoved += OnCameraPreviewRemoved;
            };
            Unloaded += (s, e) => vm.CameraPreviewRemoved -= OnCameraPreviewRemoved;
        }

        private void OnCameraPreviewRemoved(object sender, EventArgs e)
        {
            // Forces the items control to recompute its size after an item is removed.
            DragablzItemsControl.InvalidateMeasure();
        }

        private void Image_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        private void Image_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void Image_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // Only a drop of exactly one file is accepted; other data or several files are
            // ignored.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files == null || files.Length != 1)
            {
                return;
            }

            var fileInfo = new FileInfo(files[0]);
            _viewModel.AddCameraPreview(fileInfo);
        }
    }
}
