// Stand-in for WpfCanvas, which no registry here serves: an overlay keeps one marker per view model of its ItemsSource, and each marker the selectable elements the canvas hands out.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Common.Overlays.Elements;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace WpfCanvas.Overlays
{
    public abstract class MarkerOverlay<TViewModel, TMarker> : AttachableOverlay
        where TViewModel : class
        where TMarker : Marker<TViewModel>
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(MarkerOverlay<TViewModel, TMarker>),
            new PropertyMetadata(null, (d, e) => ((MarkerOverlay<TViewModel, TMarker>)d).OnItemsSourceChanged(e)));

        private readonly List<TMarker> _markers = new List<TMarker>();

        /// <summary>The marker view models to draw, in order; a collection that reports changes is followed.</summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public IReadOnlyList<TMarker> Markers => _markers;

        public IReadOnlyList<Color> ColorScale { get; private set; } = new Color[0];

        public void SetColorScale(IReadOnlyList<Color> colors)
        {
            ColorScale = colors.ToArray();
            Canvas?.Refresh();
        }

        /// <summary>The view model of the marker holding the canvas's selected element, or null.</summary>
        public TViewModel GetSelectedMarkerVm() =>
            Canvas?.SelectedElement is { } element ? _markers.FirstOrDefault(m => m.Owns(element))?.ViewModel : null;

        /// <summary>The view models of the markers holding any selected element.</summary>
        public IReadOnlyList<TViewModel> GetSelectedMarkerVms() =>
            Canvas == null
                ? new TViewModel[0]
                : _markers.Where(m => Canvas.SelectedElements.Any(m.Owns)).Select(m => m.ViewModel).ToList();

        public override IMarkerViewModel FindMarkerViewModel(ISelectableElement element) =>
            _markers.FirstOrDefault(m => m.Owns(element))?.ViewModel as IMarkerViewModel;

        protected abstract TMarker CreateMarker(TViewModel viewModel);

        private void OnItemsSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= OnItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += OnItemsChanged;
            Rebuild();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>Keeps the markers of view models still present, so their elements stay selectable.</summary>
        private void Rebuild()
        {
            var old = _markers.ToList();
            _markers.Clear();
            foreach (var viewModel in ItemsSource?.OfType<TViewModel>() ?? Enumerable.Empty<TViewModel>())
                _markers.Add(old.FirstOrDefault(m => ReferenceEquals(m.ViewModel, viewModel)) ?? CreateMarker(viewModel));
            Canvas?.Refresh();
        }
    }

    /// <summary>
    /// The drawing of one view model; its elements are made on first request and keep their
    /// identity, so a selected element can be traced back to its index.
    /// </summary>
    public abstract class Marker<TViewModel>
        where TViewModel : class
    {
        private readonly Dictionary<object, ISelectableElement> _elements = new Dictionary<object, ISelectableElement>();
        private readonly Dictionary<ISelectableElement, object> _keys = new Dictionary<ISelectableElement, object>();

        protected Marker(TViewModel viewModel) => ViewModel = viewModel;

        public TViewModel ViewModel { get; }

        public bool Owns(ISelectableElement element) => element != null && _keys.ContainsKey(element);

        protected TElement Element<TElement>(object key) where TElement : ISelectableElement, new()
        {
            if (_elements.TryGetValue(key, out var element)) return (TElement)element;
            var created = new TElement();
            _elements[key] = created;
            _keys[created] = key;
            return created;
        }

        /// <summary>The key the element was made for, when it is this marker's and of that kind.</summary>
        protected bool TryGetKey<TKey>(ISelectableElement element, out TKey key)
        {
            if (element != null && _keys.TryGetValue(element, out var k) && k is TKey typed)
            {
                key = typed;
                return true;
            }

            key = default;
            return false;
        }
    }
}
