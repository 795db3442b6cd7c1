/*
 * Implements IDataGraphView by passing axis resets, refreshes and cursor changes unchanged to the
 * TheAdjustableGraphPanel element declared in the XAML.
 */
using System.Windows.Input;

namespace MideNia.Common.Graph.Views
{
    /// <summary>
    /// Interaction logic for AdjustableGraphPanel.xaml
    /// </summary>
    public partial class AdjustableGraphPanel :IDataGraphView
    {
        public AdjustableGraphPanel()
        {
            // Loads the XAML, which creates the element that every method below delegates to.
            InitializeComponent();
        }
        public void ResetAxes()
        {
            TheAdjustableGraphPanel.ResetAxes();
        }
        public void Refresh(bool updateData)
        {
            TheAdjustableGraphPanel.Refresh(updateData);
        }

        public void SetCursor(Cursor  cursor)
        {
            TheAdjustableGraphPanel.SetCursor(cursor);
        }
    }
}
