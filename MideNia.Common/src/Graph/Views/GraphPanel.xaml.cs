using OxyPlot.Wpf;
using System.Windows.Input;
using Utils.Logger;

namespace MideNia.Common.Graph.Views
{
    /// <summary>
    ///     Interaction logic for GraphPanel.xaml
    /// </summary>
    public partial class GraphPanel : IDataGraphView
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(GraphPanel));

        /// <summary>
        /// Default constructor
        /// </summary>
        public GraphPanel()
        {
            InitializeComponent();

            // KeyDown only reaches this handler while focus is inside the panel.
            KeyDown += OnKeyDown;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // There is nothing to copy until the plot view holds a model.
            if (ThePlotView.ActualModel == null)
            {
                return;
            }

            // Any combination that includes Ctrl, such as Ctrl+Shift+C, also copies.
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                if (!ViewModels.OxyPlotHelper.CopyToClipboard(ThePlotView.ActualModel))
                {
                    Log.Error("Failed to copy the plot image to the Clipboard.");
                }

                // The key is marked handled even when the copy fails, so Ctrl+C never reaches
                // parent handlers.
                e.Handled = true;
            }
        }

        private void Control_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The axes are reset before the redraw so the refresh draws the restored ranges.
            this.ResetAxes();

            // Passing true also updates the series data, not just the rendering.
            this.Refresh(true);
        }

        /// <summary>
        /// Resets the axes to fit the data.
        /// </summary>
        public void ResetAxes()
        {
            this.ThePlotView.ResetAllAxes();
        }

        /// <summary>
        /// Refreshes the plot, optionally updating its data.
        /// </summary>
        public void Refresh(bool updateDate)
        {
            this.ThePlotView.InvalidatePlot(updateData: updateDate);
        }

        /// <summary>
        /// Changes the cursor of the plot view.
        /// </summary>
        /// <param name="cursor"></param>
        public void SetCursor(Cursor cursor)
        {
            ThePlotView.Cursor = cursor;
        }
    }
}
