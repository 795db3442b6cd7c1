using System.Windows;

namespace MideNia.Main
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// InitializeComponent loads the resources declared in App.xaml.
        /// </summary>
        public App()
        {
            InitializeComponent();
        }
    }
}
