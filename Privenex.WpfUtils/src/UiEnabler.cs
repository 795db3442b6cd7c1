/*
 * Disables the UI for the lifetime of an instance. Construction calls the callback with true and
 * optionally sets the wait cursor, and disposal undoes both in reverse order, which suits a using
 * block.
 */
using System.Windows.Input;

namespace Privenex.WpfUtils
{
    /// Create an instance of this class to disable UI. It will be re-enabled when this instance is disposed.
    public sealed class UiEnabler : System.IDisposable
    {
        /// <summary>
        /// Called with true on entry and with false on leave; the caller decides what disabling
        /// means.
        /// </summary>
        private readonly System.Action<bool> _onDisabled;
        private readonly bool _showWaitCursor;
        private bool _isDisposed;


        private UiEnabler(System.Action<bool> onDisabled, bool showWaitCursor)
        {
            _onDisabled = onDisabled ?? throw new System.ArgumentNullException(nameof(onDisabled));
            _showWaitCursor = showWaitCursor;
            OnEntry();
        }

        
        public static UiEnabler CreateWaitCursor(System.Action<bool> onDisabled)
        {
            return new UiEnabler(onDisabled, true);
        }

        
        public static UiEnabler CreateNoWaitCursor(System.Action<bool> onDisabled)
        {
            return new UiEnabler(onDisabled, false);
        }


        private void OnEntry()
        {
            _onDisabled.Invoke(true);
            if (_showWaitCursor)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }
        }


        private void OnLeave()
        {
            if (_showWaitCursor)
            {
                // Clears any cursor override, not only the one set here, so disposing a nested
                // wait-cursor instance removes the wait cursor while an outer one is still alive.
                Mouse.OverrideCursor = null;
            }
            _onDisabled.Invoke(false);
        }


        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless, because the callback receives false
            // only once.
            if (!_isDisposed)
            {
                OnLeave();
                _isDisposed = true;
            }
        }
    }
}
