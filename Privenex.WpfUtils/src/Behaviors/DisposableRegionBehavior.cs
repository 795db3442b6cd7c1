using System;
using System.Collections.Specialized;
using System.Windows;
using Prism.Regions;

namespace Privenex.WpfUtils.Behaviors
{
    /// <summary>
    /// Disposes a view that leaves its region, and its view model, when they are disposable, so pages release cameras,
    /// timers and subscriptions once they are gone.
    /// </summary>
    public class DisposableRegionBehavior : RegionBehavior
    {
        protected override void OnAttach()
        {
            Region.Views.CollectionChanged += OnViewsCollectionChanged;
        }

        private static void OnViewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove && e.Action != NotifyCollectionChangedAction.Replace)
                return;

            foreach (var view in e.OldItems)
            {
                var viewModel = (view as FrameworkElement)?.DataContext;
                (view as IDisposable)?.Dispose();
                if (!ReferenceEquals(viewModel, view))
                    (viewModel as IDisposable)?.Dispose();
            }
        }
    }
}
