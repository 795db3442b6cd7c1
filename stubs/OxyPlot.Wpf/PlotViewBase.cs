// Stand-in for OxyPlot.Wpf, which no registry here serves: the WPF plot view's model, controller and commands; drawing is left to the view that derives from it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace OxyPlot.Wpf
{
    public abstract class PlotViewBase : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotViewBase), new PropertyMetadata(null, OnModelChanged));

        public static readonly DependencyProperty ControllerProperty = DependencyProperty.Register(
            nameof(Controller), typeof(IPlotController), typeof(PlotViewBase), new PropertyMetadata(null));

        private PlotModel _currentModel;
        private IPlotController _defaultController;

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public IPlotController Controller
        {
            get => (IPlotController)GetValue(ControllerProperty);
            set => SetValue(ControllerProperty, value);
        }

        public PlotModel ActualModel => _currentModel;

        Model IView.ActualModel => _currentModel;

        public IPlotController ActualController => Controller ?? (_defaultController ??= new PlotController());

        IController IView.ActualController => ActualController;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        /// <summary>
        /// Updates the model's data when asked, then has the view drawn again.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (_currentModel != null)
                ((IPlotModel)_currentModel).Update(updateData);
            InvalidateVisual();
        }

        public void ResetAllAxes()
        {
            _currentModel?.ResetAllAxes();
            InvalidatePlot(false);
        }

        public void HideTracker() => ToolTip = null;

        public void HideZoomRectangle()
        {
        }

        /// <summary>
        /// The tracker shows only as the hit result's text in a tooltip, unlike OxyPlot.Wpf, which
        /// draws a tracker control over the plot.
        /// </summary>
        public void ShowTracker(TrackerHitResult trackerHitResult) => ToolTip = trackerHitResult?.ToString();

        /// <summary>
        /// No zoom rectangle is drawn in this stub, unlike OxyPlot.Wpf, which shows a rectangle
        /// over the plot while zooming.
        /// </summary>
        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void SetClipboardText(string text) => Clipboard.SetText(text);

        public void SetCursorType(CursorType cursorType)
        {
            Cursor = cursorType switch
            {
                CursorType.Pan => Cursors.Hand,
                CursorType.ZoomRectangle => Cursors.SizeNWSE,
                CursorType.ZoomHorizontal => Cursors.SizeWE,
                CursorType.ZoomVertical => Cursors.SizeNS,
                _ => Cursors.Arrow
            };
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (PlotViewBase)d;
            ((IPlotModel)view._currentModel)?.AttachPlotView(null);
            view._currentModel = (PlotModel)e.NewValue;
            ((IPlotModel)view._currentModel)?.AttachPlotView(view);
            view.InvalidatePlot();
        }
    }
}
