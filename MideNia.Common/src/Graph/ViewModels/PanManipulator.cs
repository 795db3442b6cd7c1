/*
 * Pan manipulator that, after a pan completes and the base class marked the mouse event handled,
 * sets the plot view's cursor to a cross when configured to; otherwise it leaves the cursor
 * unchanged.
 */
using System.Windows;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Wpf;

namespace MideNia.Common.Graph.ViewModels
{
	internal class PanManipulator : OxyPlot.PanManipulator
	{
		private readonly PlotViewBase _plotView;
		private readonly bool _useCrossCursorAsDefault;

		public PanManipulator(PlotViewBase plotView, bool useCrossCursorAsDefault)
			: base(plotView)
		{
			_plotView           = plotView;
			_useCrossCursorAsDefault = useCrossCursorAsDefault;
		}

		public override void Completed(OxyMouseEventArgs e)
		{
			base.Completed(e);
			if (!e.Handled)
			{
				return;
			}

			if (_useCrossCursorAsDefault)
			{
				_plotView.Cursor = Cursors.Cross;
			}
		}
	}
}
