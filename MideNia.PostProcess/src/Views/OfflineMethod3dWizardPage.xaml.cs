/*
 * Sets the view model as DataContext and lets a single folder be dragged onto an image folder area
 * to set that area's ImageFolder. DragEnter offers a copy effect, DragOver is marked handled, and
 * the drop checks that exactly one path was dropped and that it is a directory before storing it.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Camera.ViewModels;
using MaterialDesignThemes.Wpf;
using System.IO;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for OfflineMethod3dWizardPage.xaml
    /// </summary>
    public partial class OfflineMethod3dWizardPage
    {
        #region Constructor

        public OfflineMethod3dWizardPage(ViewModels.IOfflineMethod3dWizardPageVmLegacy viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
        #endregion Constructor

        private void ImageFolder_OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        private void ImageFolder_OnPreviewDragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void ImageFolder_OnPreviewDrop(object sender, DragEventArgs e)
        {
            // The cast runs before any check on the dropped data, so the sender must be a
            // ColorZone whose DataContext is an ImageFolderSelectionControlViewModel, or the
            // handler throws.
            var imgFolderSelectionCtrl = (ImageFolderSelectionControlViewModel)((ColorZone)sender).DataContext;

            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            // Only a drop of exactly one path is taken; dropping two folders at once changes
            // nothing.
            if (!(e.Data.GetData(DataFormats.FileDrop) is string[] folders) || folders.Length != 1) return;
            // File.GetAttributes throws if the path no longer exists; a plain file leaves
            // ImageFolder unchanged.
            var fileAttr = File.GetAttributes(folders[0]);
            if (!fileAttr.HasFlag(FileAttributes.Directory))
                return;
            imgFolderSelectionCtrl.ImageFolder = folders[0];
        }
    }

}
