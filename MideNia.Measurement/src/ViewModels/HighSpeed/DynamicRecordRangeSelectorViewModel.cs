/*
 * Tracks a chosen window of stored time moments from a dynamic recording, plus a cursor
 * (SelectedValue) that the seek commands move inside that window. MethodId must be set before
 * OnActivateAsync runs. Activation asks the mediator for the method's camera setup to size one
 * time moment, then subscribes to recorder notifications. While recording runs, every bound resets
 * to -1; once it stops, the bounds span all stored moments. Setting either range endpoint starts a
 * background query that compares frame ids at both ends to count lost images.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.HighSpeed.Notifications;
using Privenex.Application.Requests.HighSpeed.Queries;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Infrastructure;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using Utils.Common.Extensions;
using Utils.Logger;

namespace MideNia.Measurement.ViewModels.HighSpeed;

public partial class DynamicRecordRangeSelectorViewModel : IDynamicRecordRangeSelectorViewModel
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(DynamicRecordRangeSelectorViewModel));
    
    private readonly IMediator _mediator;
    /// <summary>
    /// Stays 0 until OnActivateAsync computes it, so SelectedRangeSizeGb reads 0 before activation.
    /// </summary>
    private double _timeMomentSizeMb;
    private int _selectedValue;

    /// <summary>
    /// -1 marks that no stored recording is loaded; SelectedRange checks these sentinels to decide
    /// whether the range is empty.
    /// </summary>
    private int _minValue = -1;
    private int _maxValue = -1;
    private int _selectedRangeStart = -1;
    private int _selectedRangeEnd = -1;

    /// <summary>
    /// Nullable, but it starts at 0 and is only set from the frame-id difference.
    /// </summary>
    private int? _lostImageCount = 0;
    
    private bool _isActivated;
    private string? _methodId;
    private bool _is3D;


    public DynamicRecordRangeSelectorViewModel(IMediator mediator)
    {
        _mediator = mediator;

        SetRangeStartCommand = new DelegateCommand(() =>
        {
            // Clamping against the current end keeps start at or below end; e.g. cursor 30 with
            // end 20 sets start to 20.
            SelectedRangeStart = Math.Min(SelectedValue, SelectedRangeEnd);
            // Runs without being awaited; a failure is written to the log rather than thrown here.
            NotifyTask.Create(UpdateLostImageCountAsync).WithLogger(Log);
        });

        SetRangeEndCommand = new DelegateCommand(() =>
        {
            SelectedRangeEnd = Math.Max(SelectedValue, SelectedRangeStart);
            NotifyTask.Create(UpdateLostImageCountAsync).WithLogger(Log);
        });
        
        SeekToStartCommand = new DelegateCommand(() => { SelectedValue = SelectedRangeStart; });
        SeekToEndCommand = new DelegateCommand(() => { SelectedValue = SelectedRangeEnd; });
        // Seeking stops at the range edges instead of wrapping; at end 20, next leaves the cursor
        // at 20.
        SeekToNextCommand = new DelegateCommand(() => { SelectedValue = Math.Min(SelectedValue + 1, SelectedRangeEnd); });
        SeekToPrevCommand = new DelegateCommand(() => { SelectedValue = Math.Max(SelectedValue - 1, SelectedRangeStart); });
    }
    
    public int SelectedValue
    {
        get => _selectedValue;
        set
        {
            if (_selectedValue == value)
                return;

            _selectedValue = value;
            OnPropertyChanged();
            // Raised only on a real change, after the property notification.
            SelectedValueChanged?.Invoke(this, value);
        }
    }

    public int MinValue
    {
        get => _minValue;
        private set
        {
            if (_minValue == value)
                return;

            _minValue = value;
            // SelectedRange, its size and IsEnabled all read the bounds, so their bindings must
            // refresh as well.
            OnPropertyChanged(nameof(SelectedRange));
            OnPropertyChanged(nameof(SelectedRangeSizeGb));
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged();
        }
    }

    public int MaxValue
    {
        get => _maxValue;
        private set
        {
            if (_maxValue == value)
                return;

            _maxValue = value;
            OnPropertyChanged(nameof(SelectedRange));
            OnPropertyChanged(nameof(SelectedRangeSizeGb));
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged();
        }
    }

    public int SelectedRangeStart
    {
        get => _selectedRangeStart;
        set
        {
            if (_selectedRangeStart == value)
                return;

            _selectedRangeStart = value;
            OnPropertyChanged(nameof(SelectedRange));
            OnPropertyChanged(nameof(SelectedRangeSizeGb));
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged();
        }
    }

    public int SelectedRangeEnd
    {
        get => _selectedRangeEnd;
        set
        {
            if (_selectedRangeEnd == value)
                return;

            _selectedRangeEnd = value;
            OnPropertyChanged(nameof(SelectedRange));
            OnPropertyChanged(nameof(SelectedRangeSizeGb));
            OnPropertyChanged(nameof(IsEnabled));
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The upper bound is passed as end + 1 so the selection includes its last moment; start 0 and
    /// end 9 give Length 10.
    /// </summary>
    public IntegerRange SelectedRange => _minValue != -1 || _maxValue != -1
        ? new IntegerRange(_selectedRangeStart, _selectedRangeEnd + 1)
        : IntegerRange.Empty;
    
    /// <summary>
    /// Moments in the range times the per-moment size, converted from megabytes to gigabytes.
    /// </summary>
    public double SelectedRangeSizeGb => SelectedRange.Length * _timeMomentSizeMb.Convert(MemoryUnit.Megabytes, MemoryUnit.Gigabytes);

    public int? LostImageCount
    {
        get => _lostImageCount;
        private set
        {
            if (Equals(_lostImageCount, value))
                return;
            
            _lostImageCount = value;
            OnPropertyChanged();
        }
    }

    public event EventHandler<int>? SelectedValueChanged;
    public ICommand SeekToStartCommand { get; }
    public ICommand SeekToEndCommand { get; }
    public ICommand SeekToNextCommand { get; }
    public ICommand SeekToPrevCommand { get; }
    public ICommand SetRangeStartCommand { get; }
    public ICommand SetRangeEndCommand { get; }

    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            if (_isActivated == value)
                return;

            _isActivated = value;
            OnPropertyChanged();
        }
    }

    public string? MethodId
    {
        get => _methodId;
        set
        {
            if (string.Equals(_methodId, value, StringComparison.Ordinal))
                return;

            _methodId = value;
            OnPropertyChanged();
        }
    }

    public bool Is3D
    {
        get => _is3D;
        set
        {
            if (_is3D == value)
                return;

            _is3D = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// False after ResetToEmptyRange, which disables the selector while recording runs or after
    /// deactivation.
    /// </summary>
    public bool IsEnabled => SelectedRange.Length > 0;

    public async Task OnActivateAsync()
    {
        // The camera setup query below needs a method id.
        if (MethodId == null)
            throw new InvalidOperationException("Logic error - MethodId must be specified.");
        
        try
        {
            var methodCamSetup = await _mediator.Send(new GetMethodCameraSetup(MethodId, Is3D));
            // Treats the summed AoI areas as bytes per time moment and stores the result in
            // megabytes.
            _timeMomentSizeMb = methodCamSetup.AoIs.Sum(aoi => aoi.Area).Convert(MemoryUnit.Bytes, MemoryUnit.Megabytes);
        }
        finally
        {
            // Subscribing in finally means notifications still arrive even if the setup query
            // throws; the exception still propagates to the caller.
            EventNotifier.SubscribeUi<DynamicRecorderNotification>(OnRecorderNotification);
        }
    }
    
    public Task OnDeactivateAsync()
    {
        // Unsubscribing first stops a late notification from refilling the range after the reset.
        EventNotifier.Unsubscribe<DynamicRecorderNotification>(OnRecorderNotification);
        ResetToEmptyRange();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Fetches the images stored at the start and end moments and reads only the first image of
    /// each list.
    /// </summary>
    private async Task UpdateLostImageCountAsync()
    {
        using DisposableList<CameraImageB> startImg = await _mediator.Send(new GetDynamicImages(SelectedRangeStart));
        using DisposableList<CameraImageB> endImg = await _mediator.Send(new GetDynamicImages(SelectedRangeEnd));

        // Range is inclusive, so Length counts requested frames; frame ids that skip show as lost.
        // Example: start 10, end 19 gives Length 10; ids 100 and 112 give 12 + 1 - 10 = 3 lost
        // frames, while ids 100 and 109 give 9 + 1 - 10 = 0.
        LostImageCount = (endImg[0].Id - startImg[0].Id) + 1 - SelectedRange.Length;
    }
    
    /// <summary>
    /// Wraps the async handler so its exceptions are logged instead of lost.
    /// </summary>
    private void OnRecorderNotification(DynamicRecorderNotification ntx) => OnRecorderNotificationAsync(ntx).WithLogger(Log);
    private async Task OnRecorderNotificationAsync(DynamicRecorderNotification ntx)
    {
        // While the recorder runs, the stored moments are changing, so no range is offered.
        if (ntx.IsRunning)
        {
            ResetToEmptyRange();
            return;
        }

        int numberOfTimeMoments = await _mediator.Send(new GetDynamicStoredTimeMomentCount());
        
        MinValue = 0;
        // Moments are indexed from 0; 50 stored moments give bounds 0 to 49.
        MaxValue = numberOfTimeMoments - 1;
        // Selects every stored moment; SelectedValue is left unchanged.
        SelectedRangeStart = MinValue;
        SelectedRangeEnd = MaxValue;
    }

    private void ResetToEmptyRange()
    {
        // Restores the -1 sentinels, so SelectedRange becomes empty and SelectedValue also leaves
        // the old range.
        MinValue = -1;
        MaxValue = -1;
        SelectedRangeStart = -1;
        SelectedRangeEnd = -1;
        SelectedValue = -1;
    }
}
