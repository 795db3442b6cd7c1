/*
 * Code-behind that only loads the control's markup, with no further behavior.
 */
using System.Windows.Controls;

namespace MideNia.Common.Canvas.Views.Probes.Common
{
    public partial class ProbeDetectionOptionsView : UserControl
    {
        public ProbeDetectionOptionsView()
        {
            InitializeComponent();
        }
    }
}
