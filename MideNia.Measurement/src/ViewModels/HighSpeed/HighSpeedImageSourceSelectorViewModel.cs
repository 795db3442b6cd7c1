/*
 * Offers the image sources for high-speed images: a fixed image-memory entry at index 0 followed
 * by the given storage segment descriptions, with the chosen index exposed for binding.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MideNia.Measurement.Resources;

namespace MideNia.Measurement.ViewModels.HighSpeed
{
    public class HighSpeedImageSourceSelectorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts at 0, so image memory is selected by default.
        /// </summary>
        private int _selectedImageSourceIndex;

        public HighSpeedImageSourceSelectorViewModel(string[] storageSegmentInfo)
        {
            // The array is copied into a new list. After the insert, index i > 0 maps to
            // storageSegmentInfo[i - 1], and an empty array leaves only the image-memory entry.
            var imageSourceItems = new List<string>(storageSegmentInfo);
            imageSourceItems.Insert(0, Strings.ImageMemory);

            ImageSourceItems = imageSourceItems;
        }

        public IReadOnlyList<string> ImageSourceItems { get; }

        public int SelectedImageSourceIndex
        {
            get => _selectedImageSourceIndex;
            set
            {
                if (_selectedImageSourceIndex == value)
                {
                    return;
                }

                _selectedImageSourceIndex = value;

                OnPropertyChanged(nameof(SelectedImageSourceIndex));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            PropertyChanged?.Invoke(this, args);
        }
    }
}
