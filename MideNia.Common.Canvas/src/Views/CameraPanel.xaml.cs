/*
 * Code-behind for a camera panel user control; besides loading its markup, it only exposes the
 * probes canvas declared inside it.
 */
using System.Windows;
using System.Windows.Controls;
using WpfCanvas;

namespace MideNia.Common.Canvas.Views
{
    /// <summary>
    /// Панель камеры
    /// </summary>
    public sealed partial class CameraPanel : UserControl
    {
        public CameraPanel()
        {
            InitializeComponent();
        }

        public ProbesCanvas ProbeCanvasView => TheProbesCanvas;
    }
}
