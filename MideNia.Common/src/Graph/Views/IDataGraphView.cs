using System.Windows.Input;

namespace MideNia.Common.Graph.Views
{
    /// <summary>
    /// The plot view that a graph view model drives.
    /// </summary>
    public interface IDataGraphView
    {
        void ResetAxes();
        void Refresh(bool updateData);
        void SetCursor(Cursor cursor);
    }
}
