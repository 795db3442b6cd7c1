// Stand-in for Prism.Wpf (navigation journal), which no registry here serves: the back stack of the pages a region showed.
using System.Collections.Generic;

namespace Prism.Regions
{
    public interface IRegionNavigationJournal
    {
        bool CanGoBack { get; }

        IRegionNavigationService NavigationTarget { get; set; }

        void GoBack();

        void RecordNavigation(NavigationContext context);

        void Clear();
    }

    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        /// <summary>
        /// Only a back stack is kept; Prism's journal also keeps a forward stack for GoForward.
        /// </summary>
        private readonly Stack<NavigationContext> _backStack = new Stack<NavigationContext>();
        private NavigationContext _current;
        private bool _isNavigatingInternal;

        public bool CanGoBack => _backStack.Count > 0;

        public IRegionNavigationService NavigationTarget { get; set; }

        public void GoBack()
        {
            if (!CanGoBack)
                return;

            var target = _backStack.Peek();
            NavigateInternal(target, () => _current = _backStack.Pop());
        }

        public void RecordNavigation(NavigationContext context)
        {
            if (_isNavigatingInternal)
                return;

            if (_current != null)
                _backStack.Push(_current);
            _current = context;
        }

        public void Clear()
        {
            _current = null;
            _backStack.Clear();
        }

        private void NavigateInternal(NavigationContext target, System.Action onSuccess)
        {
            _isNavigatingInternal = true;
            NavigationTarget.RequestNavigate(target.Uri, result =>
            {
                _isNavigatingInternal = false;
                if (result.Result == true)
                    onSuccess();
            }, target.Parameters);
        }
    }
}
