/*
 * Converts WPF cursors and colours into their Windows Forms and System.Drawing counterparts, for
 * code that hosts both toolkits. ToCursor finds the matching stock cursor by comparing the input
 * against each WPF Cursors property in turn. ToDrawingColor copies the channels one to one.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WpfCanvas.Utils.Wpf
{
    public static class FormsWpfExtensions
    {
        /// <summary>
        /// Matches only the stock instances from System.Windows.Input.Cursors. Any other cursor,
        /// such as one loaded from a stream or file, falls through to Cursors.Default.
        /// </summary>
        public static Cursor ToCursor(this System.Windows.Input.Cursor cursor)
        {
            if (cursor == System.Windows.Input.Cursors.Hand)
                return Cursors.Hand;

            if (cursor == System.Windows.Input.Cursors.AppStarting)
                return Cursors.AppStarting;

            if (cursor == System.Windows.Input.Cursors.Arrow)
                return Cursors.Arrow;

            // ArrowCD is not told apart from Arrow in the result, because both give Cursors.Arrow.
            if (cursor == System.Windows.Input.Cursors.ArrowCD)
                return Cursors.Arrow;

            if (cursor == System.Windows.Input.Cursors.Cross)
                return Cursors.Cross;

            if (cursor == System.Windows.Input.Cursors.Help)
                return Cursors.Help;

            if (cursor == System.Windows.Input.Cursors.IBeam)
                return Cursors.IBeam;

            if (cursor == System.Windows.Input.Cursors.No)
                return Cursors.No;

            // None, Pen and ScrollAll all collapse to Default, so a hidden WPF cursor shows as the
            // normal one after conversion.
            if (cursor == System.Windows.Input.Cursors.None)
                return Cursors.Default;

            if (cursor == System.Windows.Input.Cursors.Pen)
                return Cursors.Default;

            if (cursor == System.Windows.Input.Cursors.ScrollAll)
                return Cursors.Default;

            // The WPF Scroll cursors map to the Forms Pan cursors of the same direction, from E to
            // PanEast through SW to PanSW.
            if (cursor == System.Windows.Input.Cursors.ScrollE)
                return Cursors.PanEast;

            if (cursor == System.Windows.Input.Cursors.ScrollW)
                return Cursors.PanWest;

            if (cursor == System.Windows.Input.Cursors.ScrollN)
                return Cursors.PanNorth;

            if (cursor == System.Windows.Input.Cursors.ScrollS)
                return Cursors.PanSouth;

            if (cursor == System.Windows.Input.Cursors.ScrollNE)
                return Cursors.PanNE;

            if (cursor == System.Windows.Input.Cursors.ScrollNW)
                return Cursors.PanNW;

            if (cursor == System.Windows.Input.Cursors.ScrollSE)
                return Cursors.PanSE;

            if (cursor == System.Windows.Input.Cursors.ScrollSW)
                return Cursors.PanSW;

            // The size cursors keep their names across both toolkits.
            if (cursor == System.Windows.Input.Cursors.SizeAll)
                return Cursors.SizeAll;

            if (cursor == System.Windows.Input.Cursors.SizeNESW)
                return Cursors.SizeNESW;

            if (cursor == System.Windows.Input.Cursors.SizeNS)
                return Cursors.SizeNS;

            if (cursor == System.Windows.Input.Cursors.SizeNWSE)
                return Cursors.SizeNWSE;

            if (cursor == System.Windows.Input.Cursors.SizeWE)
                return Cursors.SizeWE;

            if (cursor == System.Windows.Input.Cursors.UpArrow)
                return Cursors.UpArrow;

            // Forms names the busy cursor WaitCursor.
            if (cursor == System.Windows.Input.Cursors.Wait)
                return Cursors.WaitCursor;

            // Unmatched cursors end here and get Default.
            return Cursors.Default;
        }

        /// <summary>
        /// Copies all four channels, including privenex, into a System.Drawing colour.
        /// </summary>
        public static Color ToDrawingColor(this System.Windows.Media.Color color)
            => Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
