/*
 * Pairs a fixed identifier with a display name that can be changed. PropertyChanged fires only
 * when the name really changes, so bound views refresh without redundant updates.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MideNia.Common.Graph3D.ViewModels
{
    public class FocusableProbeIdViewModel : INotifyPropertyChanged
    {
        private string _displayName;

        public FocusableProbeIdViewModel(string id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public string Id { get; }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change and raises the event.
                if (string.Equals(_displayName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _displayName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read builds a new instance, so renaming one Empty object never affects another.
        /// </summary>
        public static FocusableProbeIdViewModel Empty =>
            new FocusableProbeIdViewModel(string.Empty, string.Empty);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
