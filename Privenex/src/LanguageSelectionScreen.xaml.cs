/*
 * Lets the user pick a culture by clicking a button: that button's Tag, as text, becomes
 * SelectedCulture and the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Privenex
{
    /// <summary>
    /// Interaction logic for LanguageSelectionScreen.xaml
    /// </summary>
    public partial class LanguageSelectionScreen : Window
    {
        public LanguageSelectionScreen()
        {
            InitializeComponent();
        }

        public string SelectedCulture { get; private set; }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var tag = button.Tag;
            // SelectedCulture stays null if the window is closed without a button click.
            SelectedCulture = tag.ToString();
            this.Close();
        }
    }
}
