/*
 * Holds the two camera previews of a stereo pair, where the second may still be missing, and lets
 * the user swap them only once both are present. The swap command watches IsComplete, which is why
 * setting SecondCameraVm raises a change for IsComplete as well as for itself. GetCameraInfoDto
 * joins both previews' DTOs into one stereo DTO. SwapCameras swaps the previews and then puts each
 * one's selected model back on it.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Camera.ViewModels;
using Prism.Commands;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

namespace MideNia.Calibration.ViewModels
{
    public class CameraPairViewModel : INotifyPropertyChanged
    {
        private CameraPreviewViewModel _firstCameraVm;
        private CameraPreviewViewModel _secondCameraVm;

        public CameraPairViewModel(CameraPreviewViewModel firstCameraVm, 
            CameraPreviewViewModel secondCameraVm = null)
        {
            // Prism re-reads IsComplete whenever this object raises a change for it. The command
            // is created before the properties are assigned, so those first assignments already
            // set its enabled state.
            SwapCamerasCommand = new DelegateCommand(SwapCameras).ObservesCanExecute(() => IsComplete);
            FirstCameraVm = firstCameraVm;
            SecondCameraVm = secondCameraVm;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DelegateCommand SwapCamerasCommand { get; }

        public CameraPreviewViewModel FirstCameraVm
        {
            get => _firstCameraVm;
            set
            {
                if (Equals(_firstCameraVm, value)) return;
                _firstCameraVm = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FirstCameraVm)));
            }
        }

        public CameraPreviewViewModel SecondCameraVm
        {
            get => _secondCameraVm;
            set
            {
                if (Equals(_secondCameraVm, value)) return;
                _secondCameraVm = value;
                // IsComplete is computed from SecondCameraVm and has no setter, so this
                // notification is what enables or disables SwapCamerasCommand.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsComplete)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SecondCameraVm)));
            }
        }

        public bool IsComplete => SecondCameraVm != null;

        [SuppressMessage("ReSharper", "RedundantNullConditionalWithConstantExpressionWarning")]
        public StereoCameraInfoDto GetCameraInfoDto()
        {
            // A single camera is not a stereo pair, so callers get null instead of a partial DTO.
            if (SecondCameraVm == null) return null;
            return new StereoCameraInfoDto(FirstCameraVm.GetCameraInfoDto(),
                                           SecondCameraVm.GetCameraInfoDto());
        }

        public void SwapCameras()
        {
            // This matches the command being disabled while the pair is incomplete, so a direct
            // call does nothing either.
            if (SecondCameraVm == null) return;

            // The selected models are read before the swap so that each camera keeps its own model
            // (each selector lists only the models that fit its camera) when the previews change places.
            var firstCameraModel = FirstCameraVm.CameraModelSelector?.SelectedCameraModel;
            var secondCameraModel = SecondCameraVm.CameraModelSelector?.SelectedCameraModel;

            (FirstCameraVm, SecondCameraVm) = (SecondCameraVm, FirstCameraVm);

            // Trace: preview P1 showing model A and preview P2 showing model B swap places. P2
            // becomes first and is given B back, and P1 becomes second and is given A back. A
            // preview without a selector read null above and is skipped here.
            if (FirstCameraVm.CameraModelSelector != null)
            {
                FirstCameraVm.CameraModelSelector.SelectedCameraModel = secondCameraModel;
            }
            if (SecondCameraVm.CameraModelSelector != null)
            {
                SecondCameraVm.CameraModelSelector.SelectedCameraModel = firstCameraModel;
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
