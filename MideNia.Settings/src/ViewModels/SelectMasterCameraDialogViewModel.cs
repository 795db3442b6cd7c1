/*
 * Lets the user pick one camera as master from live previews in a dialog. InitCamerasAsync asks
 * for the connected camera IDs. If there are any, it opens, configures and starts those cameras
 * behind a progress dialog and adds one preview per open camera. A shared UI timer then copies the
 * latest images into the previews by position, but only while _isReady is set. CloseCamerasAsync
 * clears the previews and stops and closes the cameras. SelectCameraCommand keeps at most one
 * preview selected, and SelectedCameraId reads that selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using Privenex.Infrastructure;
using GalriNor.Types.Utilities;
using MediatR;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs.ViewModels;
using Utils.Wpf.Ui.Dialogs;
using Utils.Logger;
using GalriNor.Types.Wpf;

#pragma warning disable CS0067

namespace MideNia.Settings.ViewModels;

public class SelectMasterCameraDialogViewModel : ICustomDialogViewModel
{
    private readonly IMediator _mediator;
    private readonly IDialogService _dialogService;
    private readonly ILogger _log;
    /// <summary>
    /// The order of the previews must match the order of the images from GetLastCameraImages,
    /// because the tick pairs them by index.
    /// </summary>
    private readonly ObservableCollection<CameraPreviewViewModel> _cameraPreviews = new();
    /// <summary>
    /// Gates the timer handler; it is true only between the end of InitCamerasAsync and the start
    /// of CloseCamerasAsync.
    /// </summary>
    private bool _isReady;

    public SelectMasterCameraDialogViewModel(
        IMediator mediator,
        IDialogService dialogService,
        IUiUpdateTimer uiTimer)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _dialogService = dialogService;
        _log = LogManager.GetLogger(GetType());
        CameraPreviews = new ReadOnlyObservableCollection<CameraPreviewViewModel>(_cameraPreviews);
        SelectCameraCommand = new DelegateCommand<CameraPreviewViewModel>(OnSelectCamera);
        // The weak event registration keeps the timer from holding this dialog alive after it is
        // no longer referenced.
        WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
    }

    public ReadOnlyObservableCollection<CameraPreviewViewModel> CameraPreviews { get; }

    public DelegateCommand<CameraPreviewViewModel> SelectCameraCommand { get; }

    public bool HasNoCamera => CameraPreviews.Count == 0;

    public string SelectedCameraId
        => CameraPreviews.SingleOrDefault(cam => cam.Selected)?.Id;

    public async Task InitCamerasAsync()
    {
        var synchronizableCameraIds = await _mediator.Send(new GetConnectedCameraIds(true)).ConfigureAwait(true);

        if (synchronizableCameraIds.Length > 0)
        {
            // The using declaration closes the progress dialog when this block ends, including
            // when a request throws.
            using var handle = _dialogService.ShowProgressDialog(message: Strings.StartingCameras, isIndeterminate: true);
            await _mediator.Send(new OpenCameras(synchronizableCameraIds)).ConfigureAwait(true);
            await _mediator.Send(new DisableCameraSynchronization()).ConfigureAwait(true);
            await _mediator.Send(new StartCameras()).ConfigureAwait(true);
            await _mediator.Send(new ResetCameraAoIs()).ConfigureAwait(true);

            var cameraDescriptions = await _mediator.Send(new GetOpenCameraInfo(synchronizableCameraIds)).ConfigureAwait(true);

            foreach (var description in cameraDescriptions)
            {
                var cameraPreview = new CameraPreviewViewModel(description, cameraModelSelector: null);
                _cameraPreviews.Add(cameraPreview);
            }
        }

        // Set even when no cameras were found; the tick handler still returns early because the
        // preview list is empty.
        _isReady = true;
    }

    public async Task CloseCamerasAsync()
    {
        // Cleared before anything else so that later ticks return at once. When no previews exist,
        // no stop or close requests are sent.
        _isReady = false;
        
        if (_cameraPreviews.Count == 0)
            return;
        
        _cameraPreviews.Clear();
        
        await _mediator.Send(new StopCameras()).ConfigureAwait(true);
        await _mediator.Send(new CloseCameras()).ConfigureAwait(true);
    }

    bool ICustomDialogViewModel.ShowCustomCloseButton { get; set; }

    string ICustomDialogViewModel.CustomCloseButtonText { get; set; }

    public IDialogHost DialogHost { get; set; }

    /// <summary>
    /// Always allows the dialog to close, whatever the result.
    /// </summary>
    public bool OnClosing(DialogResult result)
    {
        return true;
    }

    private void OnSelectCamera(CameraPreviewViewModel vm)
    {
        foreach (var model in CameraPreviews)
        {
            // For example, with previews A, B and C, choosing B sets B to selected and A and C to
            // not selected.
            model.Selected = model == vm;
        }
    }

    /// <summary>
    /// Because this is an async void event handler, an uncaught exception would not reach the
    /// timer, so the body catches and logs it. ToList takes a snapshot so that clearing the
    /// collection during an await does not disturb the loop.
    /// </summary>
    private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
    {
        var cameraPreviews = CameraPreviews.ToList();
        
        if (!_isReady || cameraPreviews.Count == 0)
            return;

        // The deferral from the tick arguments is held until the method exits, across the awaits
        // below.
        using var deferral = args.GetDeferral();

        try
        {
            using var images = await _mediator.Send(new GetLastCameraImages(true)).ConfigureAwait(true);

            if (images is null)
                return;
            
            // The images are matched to previews by position, so differing counts throw; the catch
            // below logs this and skips the frame.
            if (cameraPreviews.Count != images.Count)
                throw new IndexOutOfRangeException("Camera preview count and images count does not equal.");
            
            for (var i = 0; i < images.Count; i++)
            {
                var writableBitmap = cameraPreviews[i].Image;
                // The first frame creates each preview's bitmap, and later frames copy into that
                // same bitmap.
                if (writableBitmap is null)
                    cameraPreviews[i].Image = images[i].Image.ToWritableBitmap();
                else
                    images[i].Image.CopyToBitmapSource(writableBitmap);
            }
        }
        catch (Exception ex)
        {
            _log.Error("Update camera preview image failed.", ex);
        }
    }
}
