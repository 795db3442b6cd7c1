/*
 * Page that takes its view model in the constructor and binds it as DataContext. The two
 * subclasses accept only the dynamic or the high-speed view-model interface, so each page variant
 * needs its matching view model.
 */
using System.Windows.Controls;
using MideNia.Measurement.ViewModels.HighSpeed;

namespace MideNia.Measurement.Views.HighSpeed
{
    public partial class RecorderPage : UserControl
    {
        public RecorderPage(IRecorderPageViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }

    public class DynamicRecorderPage : RecorderPage
    {
        public DynamicRecorderPage(IDynamicRecorderPageViewModel vm) : base(vm)
        {
        }
    }

    public class HighSpeedRecorderPage : RecorderPage
    {
        public HighSpeedRecorderPage(IHighSpeedRecorderPageViewModel vm) : base(vm)
        {
        }
    }
}
