/*
 * Stops the column splitter from being dragged past the right edge of Grid, by swallowing mouse
 * moves that would push the splitter out of view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MideNia.Common.Scripts.Views
{
    public partial class CustomValuesEditor : UserControl
    {
        /// <summary>
        /// Distance from the pointer to the splitter's right edge, captured on mouse down and used
        /// by every following move.
        /// </summary>
        private double _gridSplitterXOffset = 0.0;

        public CustomValuesEditor()
        {
            InitializeComponent();
        }

        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var gridSplitter = (GridSplitter) sender;
            // For a splitter 6 wide pressed at X=2, the offset is 4.
            _gridSplitterXOffset = gridSplitter.ActualWidth - e.GetPosition(gridSplitter).X;
        }

        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The pointer plus the offset is where the splitter's right edge would be, so the move
            // is handled (cancelled) once that edge would pass Grid's width.
            if (e.GetPosition(Grid).X > (Grid.ActualWidth - _gridSplitterXOffset))
            {
                e.Handled = true;
            }
        }
    }
}
