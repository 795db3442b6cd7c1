// Stand-in for Prism.Wpf (region navigation), which no registry here serves: asks the current page to confirm, finds or builds the target page and tells both pages.
using System;
using System.Linq;
using System.Windows;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionNavigationService
    {
        IRegion Region { get; set; }

        IRegionNavigationJournal Journal { get; }

        event EventHandler<RegionNavigationEventArgs> Navigated;

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IContainerProvider _container;

        public RegionNavigationService(IContainerProvider container, IRegionNavigationJournal journal)
        {
            _container = container;
            Journal = journal;
            Journal.NavigationTarget = this;
        }

        public IRegion Region { get; set; }

        public IRegionNavigationJournal Journal { get; }

        public event EventHandler<RegionNavigationEventArgs> Navigated;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var callback = navigationCallback ?? (_ => { });
            var context = new NavigationContext(this, target, navigationParameters);
            var current = Region.ActiveViews.FirstOrDefault();

            // The active view, then its view model, may hold the navigation back.
            Confirm(current, context, viewConfirmed =>
            {
                if (!viewConfirmed)
                {
                    callback(new NavigationResult(context, false));
                    return;
                }

                Confirm((current as FrameworkElement)?.DataContext, context, modelConfirmed =>
                {
                    if (modelConfirmed)
                        Execute(current, context, callback);
                    else
                        callback(new NavigationResult(context, false));
                });
            });
        }

        private static void Confirm(object target, NavigationContext context, Action<bool> continuation)
        {
            if (target is IConfirmNavigationRequest confirm)
                confirm.ConfirmNavigationRequest(context, continuation);
            else
                continuation(true);
        }

        private void Execute(object current, NavigationContext context, Action<NavigationResult> callback)
        {
            try
            {
                if (current != null)
                    Notify<INavigationAware>(current, a => a.OnNavigatedFrom(context));

                var view = FindOrCreateView(context);
                Region.Activate(view);
                Journal.RecordNavigation(context);
                Notify<INavigationAware>(view, a => a.OnNavigatedTo(context));
                callback(new NavigationResult(context, true));
                Navigated?.Invoke(this, new RegionNavigationEventArgs(context));
            }
            catch (Exception ex)
            {
                Fail(context, callback, ex);
            }
        }

        /// <summary>
        /// Only the callback hears of a failure here; Prism's service also raises NavigationFailed.
        /// </summary>
        private void Fail(NavigationContext context, Action<NavigationResult> callback, Exception error)
        {
            callback(new NavigationResult(context, error));
        }

        /// <summary>
        /// Reuses a view of the requested name already in the region when it (or its view model) agrees to be the target; else
        /// builds the view registered under that name.
        /// </summary>
        private object FindOrCreateView(NavigationContext context)
        {
            var name = GetViewName(context.Uri);
            foreach (var view in Region.Views.Where(v => v.GetType().Name == name || v.GetType().FullName == name))
            {
                var aware = view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;
                if (aware == null || aware.IsNavigationTarget(context))
                    return view;
            }

            var created = _container.Resolve(typeof(object), name)
                ?? throw new InvalidOperationException($"No view is registered under the name '{name}'.");
            Region.Add(created);
            return created;
        }

        private static string GetViewName(Uri uri)
        {
            var text = uri.OriginalString;
            var queryStart = text.IndexOf('?');
            return queryStart < 0 ? text : text.Substring(0, queryStart);
        }

        private static void Notify<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewTarget)
                action(viewTarget);
            if ((view as FrameworkElement)?.DataContext is T modelTarget && !ReferenceEquals(modelTarget, view))
                action(modelTarget);
        }
    }
}
