/*
 * Common base for camera model pickers: it keeps the list of offered models and chooses the
 * initial selection once, in the constructor.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Camera.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MideNia.Calibration.ViewModels
{
    public abstract class CameraModelSelectorViewModelBase : ICameraModelSelectorViewModel, INotifyPropertyChanged
    {
        protected CameraModelSelectorViewModelBase(IReadOnlyList<CameraModelDto> availableCameraModels)
        {
            AvailableCameraModels = availableCameraModels;
            SelectedCameraModel = SelectPreferredCameraModel(availableCameraModels);
        }

        public IEnumerable<CameraModelDto> AvailableCameraModels { get; }
        public CameraModelDto? SelectedCameraModel { get; set; }

        /// <summary>
        /// Among models whose Priority is MatchingId, picks the one with the latest LastWriteTime;
        /// if none match, picks the first model in the list. Example: matching models written at
        /// times t1 &lt; t2 give the t2 one. An empty list makes FirstOrDefault return null, so
        /// SelectedCameraModel starts as null.
        /// </summary>
        private static CameraModelDto SelectPreferredCameraModel(IReadOnlyList<CameraModelDto> availableCameraModelVms)
        {
            CameraModelDto? modelPossiblyWithTheNewestTimestamp = null;
            foreach (var modelVm in availableCameraModelVms)
            {
                if (modelVm.Priority == CameraModelPriorityDto.MatchingId)
                {
                    // Strict greater-than keeps the earlier entry when two matching models share a
                    // timestamp.
                    if (modelPossiblyWithTheNewestTimestamp == null ||
                        modelVm.LastWriteTime > modelPossiblyWithTheNewestTimestamp.LastWriteTime)
                    {
                        modelPossiblyWithTheNewestTimestamp = modelVm;
                    }
                }
            }

            return (modelPossiblyWithTheNewestTimestamp ?? availableCameraModelVms.FirstOrDefault());
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
