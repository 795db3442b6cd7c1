/*
 * Keeps two change-notifying flags for paired-circle detection, together with a nested
 * circle-detection options object, and converts the whole set to and from a DTO. CreateFromDto
 * builds an empty instance and fills it through UpdateFromDto. CreateDto and UpdateFromDto copy
 * the flags directly and hand the nested object to the nested object's own CreateDto and
 * UpdateFromDto.
 */
using System.ComponentModel;
using Privenex.Application.Requests.Methods.Dtos;
using PropertyChanged;

namespace MideNia.Common.Options
{
    public class CirclePairDetectionOptions : INotifyPropertyChanged
    {
        private bool _detectAtStart;
        private bool _maintainsL0;

        public bool DetectAtStart
        {
            get => _detectAtStart;
            set
            {
                if (_detectAtStart == value)
                {
                    return;
                }

                _detectAtStart = value;
                OnPropertyChanged(nameof(DetectAtStart));
            }
        }

        public bool MaintainsL0
        {
            get => _maintainsL0;
            set
            {
                if (_maintainsL0 == value)
                {
                    return;
                }

                _maintainsL0 = value;
                OnPropertyChanged(nameof(MaintainsL0));
            }
        }

        public static CirclePairDetectionOptions CreateFromDto(CirclePairDetectionOptionsDto dto)
        {
            var options = new CirclePairDetectionOptions();
            options.UpdateFromDto(dto);
            return options;
        }

        public CirclePairDetectionOptionsDto CreateDto()
        {
            return new CirclePairDetectionOptionsDto
            {
                DetectAtStart = DetectAtStart,
                MaintainsL0 = MaintainsL0,
                CircleDetectionOptions = CircleDetectionOptions.CreateDto()
            };
        }

        /// <summary>
        /// Each flag is assigned through its setter, so bound views are notified only for flags
        /// whose value differs. The nested options are updated in place rather than replaced.
        /// </summary>
        public void UpdateFromDto(CirclePairDetectionOptionsDto dto)
        {
            DetectAtStart = dto.DetectAtStart;
            MaintainsL0 = dto.MaintainsL0;
            CircleDetectionOptions.UpdateFromDto(dto.CircleDetectionOptions);
        }

        /// <summary>
        /// This property is get-only and created together with the instance, so the reference never
        /// changes and bindings to it stay valid across UpdateFromDto calls.
        /// </summary>
        public CircleDetectionOptions CircleDetectionOptions { get; } = new();

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
