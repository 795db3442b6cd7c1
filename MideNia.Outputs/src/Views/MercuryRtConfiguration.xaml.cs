/*
 * Code-behind with no logic beyond loading this user control's XAML.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views
{
    public partial class MercuryRtConfiguration : UserControl
    {
        public MercuryRtConfiguration()
        {
            InitializeComponent();
        }
    }
}
