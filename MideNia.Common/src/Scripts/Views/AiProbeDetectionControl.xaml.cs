using System.Windows;

namespace MideNia.Common.Scripts.Views
{
    public partial class AiProbeDetectionControl
    {
        /// <summary>
        /// Only builds the XAML tree; the control holds no logic of its
        /// own.
        /// </summary>
        public AiProbeDetectionControl()
        {
            InitializeComponent();
        }
    }
}
