/*
 * Wraps the index of a selected graph point in an immutable MediatR notification, so handlers can
 * react to the selection.
 */
using MediatR;

namespace MideNia.Common.Graph.Notifications
{
    public class GraphPointSelectedNotification : INotification
    {
        public GraphPointSelectedNotification(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
