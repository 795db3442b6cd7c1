namespace SyncApp.WpfUtils
{
    /// <summary>
    /// Provides a singleton wrapper around <see cref="System.Windows.Shell.TaskbarItemInfo"/>
    /// to track and manage the application's taskbar progress state.
    /// </summary>
    public sealed class TaskbarProgressState
    {
        private static TaskbarProgressState? _instance;
        private System.Windows.Shell.TaskbarItemInfo? _info;

        /// <summary>Gets the singleton instance of <see cref="TaskbarProgressState"/>.</summary>
        public static TaskbarProgressState Instance => _instance ??= new TaskbarProgressState();

        /// <summary>Gets a value indicating whether the taskbar item is in an indeterminate (busy) state.</summary>
        public bool IsBusy
        {
            get
            {
                var taskBarItem = _info;
                return taskBarItem != null && taskBarItem.ProgressState == System.Windows.Shell.TaskbarItemProgressState.Indeterminate;
            }
        }

        private TaskbarProgressState() { }

        /// <summary>Initializes the busy indicator with the specified taskbar info instance.</summary>
        public void Init(System.Windows.Shell.TaskbarItemInfo info)
        {
            _info = info;
        }

        /// <summary>Clears the taskbar info reference.</summary>
        public void DeInit()
        {
            _info = null;
        }

        /// <summary>Sets the taskbar progress state to busy (indeterminate) or removes it, dispatching to the UI thread if necessary.</summary>
        public void SetBusy(bool busy)
        {
            // Does nothing before Init or after DeInit, so callers can call it at any time.
            if (_info == null) { return; }
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher?.CheckAccess() == true)
            {
                Update();
            }
            else
            {
                // When Application.Current is null, no dispatcher exists and the update is
                // skipped.
                dispatcher?.Invoke(Update);
            }

            void Update()
            {
                var state = busy ? System.Windows.Shell.TaskbarItemProgressState.Indeterminate : System.Windows.Shell.TaskbarItemProgressState.None;
                // Skips the assignment when the state is already set, avoiding a redundant
                // property change.
                if (_info.ProgressState == state) return;
                _info.ProgressState = state;
            }
        }
    }
}
