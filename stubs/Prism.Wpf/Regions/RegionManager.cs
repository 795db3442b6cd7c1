// Stand-in for Prism.Wpf (region manager), which no registry here serves: finds regions named in XAML, shows their active view and navigates them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        IRegionManager CreateRegionManager();

        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, string source);

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, (d, e) => UpdateRegions()));

        private readonly Dictionary<string, List<Type>> _registeredViews = new Dictionary<string, List<Type>>();

        public RegionManager()
        {
            Regions = new RegionCollection(this);
        }

        public IRegionCollection Regions { get; }

        public static string GetRegionName(DependencyObject d) => (string)d.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject d, string value) => d.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject d) => (IRegionManager)d.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject d, IRegionManager value) => d.SetValue(RegionManagerProperty, value);

        public IRegionManager CreateRegionManager() => new RegionManager();

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (!_registeredViews.TryGetValue(regionName, out var types))
                _registeredViews[regionName] = types = new List<Type>();
            types.Add(viewType);

            if (Regions.ContainsRegionWithName(regionName))
                AddRegisteredView(Regions[regionName], viewType);
            return this;
        }

        public void RequestNavigate(string regionName, string source)
            => RequestNavigate(regionName, source, null, null);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, source, null, navigationParameters);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
            => RequestNavigate(regionName, source, navigationCallback, null);

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var target = new Uri(source, UriKind.RelativeOrAbsolute);
            if (!Regions.ContainsRegionWithName(regionName))
            {
                var error = new InvalidOperationException($"The region '{regionName}' does not exist.");
                navigationCallback?.Invoke(new NavigationResult(new NavigationContext(null, target, navigationParameters), error));
                return;
            }

            Regions[regionName].NavigationService.RequestNavigate(target, navigationCallback, navigationParameters);
        }

        internal void OnRegionAdded(IRegion region)
        {
            if (_registeredViews.TryGetValue(region.Name, out var types))
                foreach (var type in types)
                    AddRegisteredView(region, type);
        }

        private static void AddRegisteredView(IRegion region, Type viewType)
        {
            var view = ContainerLocator.Container.Resolve(viewType);
            region.Add(view);
            // Here only the first view added to a region with no active view is activated,
            // whatever the host. In Prism an ItemsControl host gets a region in which every view
            // is active.
            if (!region.ActiveViews.Any())
                region.Activate(view);
        }

        private static readonly List<WeakReference<FrameworkElement>> PendingHosts = new List<WeakReference<FrameworkElement>>();

        /// <summary>
        /// Creates the regions whose hosts could not find a region manager yet; runs when a host loads or a manager is set.
        /// </summary>
        public static void UpdateRegions()
        {
            foreach (var reference in PendingHosts.ToList())
            {
                if (!reference.TryGetTarget(out var host) || TryCreateRegion(host))
                    PendingHosts.Remove(reference);
            }
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is not string || d is not FrameworkElement host || TryCreateRegion(host))
                return;

            PendingHosts.Add(new WeakReference<FrameworkElement>(host));
            host.Loaded += OnHostLoaded;
        }

        private static void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            var host = (FrameworkElement)sender;
            host.Loaded -= OnHostLoaded;
            UpdateRegions();
        }

        /// <summary>
        /// The region belongs to the nearest region manager set on the host or an element above it. Its views are shown in
        /// the host: the active one in a ContentControl, all of them in an ItemsControl.
        /// </summary>
        private static bool TryCreateRegion(FrameworkElement host)
        {
            var name = GetRegionName(host);
            var manager = FindRegionManager(host);
            if (manager == null)
                return false;
            if (manager.Regions.ContainsRegionWithName(name))
                return true;

            var region = new Region { Name = name };
            // Hosts other than ContentControl and ItemsControl still get a region here, but they
            // show none of its views. Prism picks a region adapter by host type and fails to
            // create the region when no adapter is registered for it. Prism's ItemsControl adapter
            // also refuses a host whose ItemsSource or Items are already set, whereas this stub
            // overwrites ItemsSource.
            switch (host)
            {
                case ContentControl contentControl:
                    region.ActiveViews.CollectionChanged += (s, a) => contentControl.Content = region.ActiveViews.FirstOrDefault();
                    break;
                case ItemsControl itemsControl:
                    itemsControl.ItemsSource = region.Views;
                    break;
            }

            var behaviorFactory = ContainerLocator.Container?.Resolve<IRegionBehaviorFactory>();
            if (behaviorFactory != null)
                foreach (var key in behaviorFactory)
                    region.Behaviors.Add(key, behaviorFactory.CreateFromKey(key));

            manager.Regions.Add(region);
            return true;
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            for (var current = element; current != null;
                 current = LogicalTreeHelper.GetParent(current) ?? (current is Visual ? VisualTreeHelper.GetParent(current) : null))
            {
                var manager = GetRegionManager(current);
                if (manager != null)
                    return manager;
            }

            return null;
        }

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly RegionManager _owner;
            private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

            public RegionCollection(RegionManager owner)
            {
                _owner = owner;
            }

            public IRegion this[string regionName] => _regions.TryGetValue(regionName, out var region)
                ? region
                : throw new KeyNotFoundException($"The region manager does not contain the region '{regionName}'.");

            public void Add(IRegion region)
            {
                _regions.Add(region.Name, region);
                region.RegionManager = _owner;
                _owner.OnRegionAdded(region);
            }

            public bool Remove(string regionName) => _regions.Remove(regionName);

            public bool ContainsRegionWithName(string regionName) => _regions.ContainsKey(regionName);

            public IEnumerator<IRegion> GetEnumerator() => _regions.Values.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
