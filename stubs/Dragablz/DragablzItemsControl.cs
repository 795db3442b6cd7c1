// Stand-in for Dragablz, which no registry here serves: an items control that lays its items out in a row and reports their order to a position monitor (items are not dragged).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]
[assembly: XmlnsPrefix("http://dragablz.net/winfx/xaml/dragablz", "dragablz")]

namespace Dragablz
{
    /// <summary>
    /// An empty content container in this stub; the Dragablz item also has dragging, selection and
    /// its own position, and none of that exists here.
    /// </summary>
    public class DragablzItem : ContentControl
    {
    }

    public interface IItemsOrganiser
    {
        void Organise(DragablzItemsControl requestor, Size measureBounds, IEnumerable<DragablzItem> items);
    }

    /// <summary>
    /// Places the items one after another along its orientation, in their current order.
    /// </summary>
    public abstract class StackOrganiser : IItemsOrganiser
    {
        protected StackOrganiser(Orientation orientation)
        {
            Orientation = orientation;
        }

        public Orientation Orientation { get; }

        public virtual void Organise(DragablzItemsControl requestor, Size measureBounds, IEnumerable<DragablzItem> items)
        {
            var offset = 0d;
            foreach (var item in items)
            {
                item.Measure(measureBounds);
                if (Orientation == Orientation.Horizontal)
                {
                    Canvas.SetLeft(item, offset);
                    offset += item.DesiredSize.Width;
                }
                else
                {
                    Canvas.SetTop(item, offset);
                    offset += item.DesiredSize.Height;
                }
            }
        }
    }

    public class HorizontalOrganiser : StackOrganiser
    {
        public HorizontalOrganiser()
            : base(Orientation.Horizontal)
        {
        }
    }

    public class OrderChangedEventArgs : EventArgs
    {
        public OrderChangedEventArgs(object[] previousOrder, object[] newOrder)
        {
            PreviousOrder = previousOrder;
            NewOrder = newOrder ?? throw new ArgumentNullException(nameof(newOrder));
        }

        public object[] PreviousOrder { get; }

        public object[] NewOrder { get; }
    }

    public abstract class PositionMonitor
    {
        public event EventHandler<OrderChangedEventArgs> OrderChanged;

        internal void OnOrderChanged(OrderChangedEventArgs e) => OrderChanged?.Invoke(this, e);
    }

    public class HorizontalPositionMonitor : PositionMonitor
    {
    }

    public class DragablzItemsControl : ItemsControl
    {
        public static readonly DependencyProperty ItemsOrganiserProperty = DependencyProperty.Register(
            nameof(ItemsOrganiser), typeof(IItemsOrganiser), typeof(DragablzItemsControl), new PropertyMetadata(null));

        public static readonly DependencyProperty PositionMonitorProperty = DependencyProperty.Register(
            nameof(PositionMonitor), typeof(PositionMonitor), typeof(DragablzItemsControl), new PropertyMetadata(null));

        private object[] _order = Array.Empty<object>();

        public DragablzItemsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
        }

        public IItemsOrganiser ItemsOrganiser
        {
            get => (IItemsOrganiser)GetValue(ItemsOrganiserProperty);
            set => SetValue(ItemsOrganiserProperty, value);
        }

        public PositionMonitor PositionMonitor
        {
            get => (PositionMonitor)GetValue(PositionMonitorProperty);
            set => SetValue(PositionMonitorProperty, value);
        }

        protected override DependencyObject GetContainerForItemOverride() => new DragablzItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is DragablzItem;

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var containers = Items.Cast<object>().Select(i => ItemContainerGenerator.ContainerFromItem(i)).OfType<DragablzItem>().ToList();
            (ItemsOrganiser ?? new HorizontalOrganiser()).Organise(this, arrangeBounds, containers);
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// The monitor learns the item order whenever the items change.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            var previous = _order;
            _order = Items.Cast<object>().ToArray();
            PositionMonitor?.OnOrderChanged(new OrderChangedEventArgs(previous, _order));
        }
    }
}
