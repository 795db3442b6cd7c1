// Stand-in for Prism.Wpf (regions), which no registry here serves: a named place in a view that holds views, shows the active one and navigates between them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionManager RegionManager { get; set; }

        IRegionBehaviorCollection Behaviors { get; }

        IRegionNavigationService NavigationService { get; set; }

        IRegionManager Add(object view);

        void Remove(object view);

        void RemoveAll();

        void Activate(object view);

        void Deactivate(object view);
    }

    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();
        private IRegionNavigationService _navigationService;

        public Region()
        {
            Behaviors = new RegionBehaviorCollection(this);
        }

        public string Name { get; set; }

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public IRegionManager RegionManager { get; set; }

        public IRegionBehaviorCollection Behaviors { get; }

        public IRegionNavigationService NavigationService
        {
            get
            {
                if (_navigationService == null)
                    NavigationService = new RegionNavigationService(Prism.Ioc.ContainerLocator.Container, new RegionNavigationJournal());
                return _navigationService;
            }
            set
            {
                _navigationService = value;
                if (_navigationService != null)
                    _navigationService.Region = this;
            }
        }

        public IRegionManager Add(object view)
        {
            if (view == null) throw new ArgumentNullException(nameof(view));
            if (_views.Contains(view)) throw new InvalidOperationException("The view is already in the region.");

            _views.Items.Add(view);
            return RegionManager;
        }

        public void Remove(object view)
        {
            // Removing a view that is not in the region does nothing here. Prism's Region throws
            // ArgumentException for such a view, and it does the same in Deactivate.
            Deactivate(view);
            _views.Items.Remove(view);
        }

        public void RemoveAll()
        {
            foreach (var view in _views.ToList())
                Remove(view);
        }

        /// <summary>
        /// A region shows one view at a time: activating a view deactivates the others.
        /// </summary>
        public void Activate(object view)
        {
            if (!_views.Contains(view)) throw new ArgumentException("The view is not in the region.", nameof(view));
            if (_activeViews.Contains(view)) return;

            // Prism's plain Region lets several views be active at once. Only its
            // SingleActiveRegion, which Prism creates for ContentControl hosts, deactivates the
            // other views like this.
            foreach (var active in _activeViews.ToList())
                Deactivate(active);
            _activeViews.Items.Add(view);
        }

        public void Deactivate(object view) => _activeViews.Items.Remove(view);

        private sealed class ViewsCollection : IViewsCollection
        {
            public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

            public event NotifyCollectionChangedEventHandler CollectionChanged
            {
                add => Items.CollectionChanged += value;
                remove => Items.CollectionChanged -= value;
            }

            public bool Contains(object value) => Items.Contains(value);

            public IEnumerator<object> GetEnumerator() => Items.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }

    public interface IRegionCollection : IEnumerable<IRegion>
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool Remove(string regionName);

        bool ContainsRegionWithName(string regionName);
    }
}
