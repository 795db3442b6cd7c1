/*
 * Code-behind for the correspondence finder options control. Focus handlers on the template side
 * input copy its focus state into IsTemplateSideFocused on the CorrespondenceFinderOptions
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Options
{
    public partial class CorrespondenceFinderOptionsSelector : UserControl
    {
        public CorrespondenceFinderOptionsSelector()
        {
            InitializeComponent();
        }

        private void TemplateSideOnGotFocus(object sender, RoutedEventArgs e)
        {
            ((CorrespondenceFinderOptions)DataContext).IsTemplateSideFocused = true;
        }
        
        private void TemplateSideOnLostFocus(object sender, RoutedEventArgs e)
        {
            ((CorrespondenceFinderOptions)DataContext).IsTemplateSideFocused = false;
        }
    }
}
