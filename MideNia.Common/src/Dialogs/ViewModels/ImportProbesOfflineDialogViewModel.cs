/*
 * View model for a dialog that picks a source method, a record within it and an import mode for
 * probes. The constructor rejects an empty method list or any method without records, then
 * preselects the method named like the current one, else the first. Changing SelectedMethod resets
 * SelectedRecord to the first available record, and that reset raises notifications for the probe
 * count text and tooltip derived from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Resources;
using PropertyChanged;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels;

public class ImportProbesOfflineDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
{
   private readonly string _currentMethodName;
   private readonly string _currentRecordName;

   private MethodRecordInfoDto? _selectedRecord;
   private OfflineMethodFileInfoDto _selectedMethod;
   private ImportProbesModeDto _mode = ImportProbesModeDto.Both;

   public event PropertyChangedEventHandler? PropertyChanged;

   public ImportProbesOfflineDialogViewModel(IReadOnlyList<OfflineMethodFileInfoDto> availableMethods, string currentMethodName, string currentRecordName)
   {
      if (availableMethods.Count == 0)
         throw new ArgumentException("No available method provided.", nameof(availableMethods));

      if (availableMethods.Any(item => item.Records.Count == 0))
         throw new ArgumentException("No available record provided in some of the methods.", nameof(availableMethods));

      _currentMethodName = currentMethodName;
      _currentRecordName = currentRecordName;

      AvailableMethods = availableMethods;
      // SingleOrDefault throws if two methods share the current method's name; with no match, the
      // first method is used.
      _selectedMethod = availableMethods.SingleOrDefault(item => item.Name == _currentMethodName) ?? availableMethods[0];
      SelectedRecord = AvailableRecords.First();
   }

   public IReadOnlyList<OfflineMethodFileInfoDto> AvailableMethods { get; }

   public OfflineMethodFileInfoDto SelectedMethod
   {
      get => _selectedMethod;
      set
      {
         if (Equals(_selectedMethod, value))
            return;
         _selectedMethod = value;
         // AvailableRecords is computed from SelectedMethod, so it is announced here; the record
         // reset below raises its own notifications.
         OnPropertyChanged(nameof(AvailableRecords), nameof(SelectedMethod));
         SelectedRecord = AvailableRecords.First();
      }
   }

   /// <summary>
   /// For the current method, records named like the current record are left out; OfType also drops
   /// null entries.
   /// </summary>
   public IEnumerable<MethodRecordInfoDto> AvailableRecords => SelectedMethod.Name == _currentMethodName
      ? SelectedMethod.Records.OfType<MethodRecordInfoDto>().Where(item => item.Name != _currentRecordName)
      : SelectedMethod.Records.OfType<MethodRecordInfoDto>();

   public MethodRecordInfoDto? SelectedRecord
   {
      get => _selectedRecord;
      set
      {
         if (Equals(_selectedRecord, value))
            return;
         _selectedRecord = value;
         OnPropertyChanged(nameof(SelectedProbeCountString), nameof(SelectedProbesTooltip), nameof(SelectedRecord));
      }
   }

   public string? SelectedProbeCountString
   {
      get
      {
         if (SelectedRecord is null)
            return string.Empty;

         // Example: three probes give "3 ", then Strings.Probes and Strings.HoverForInfo; one
         // probe uses the singular word; zero gets no hover hint because the tooltip is null then.
         if (SelectedRecord.Probes.Count > 1)
            return $"{SelectedRecord.Probes.Count} {Strings.Probes} {Strings.HoverForInfo}";

         if (SelectedRecord.Probes.Count == 1)
            return $"1 {Strings.Probe} {Strings.HoverForInfo}";

         return $"0 {Strings.Probes}";
      }
   }

   public string? SelectedProbesTooltip
   {
      get
      {
         // One line per probe, as "display name - type name", joined with the platform newline.
         if (SelectedRecord is null || SelectedRecord.Probes.Count == 0)
            return null;

         return string.Join(Environment.NewLine, SelectedRecord.Probes.Select(item => $"{item.ProbeDisplayName} - {item.ProbeTypeName}"));
      }
   }

   public ImportProbesModeDto Mode
   {
      get => _mode;
      set
      {
         if (_mode == value)
            return;
         _mode = value;
         OnPropertyChanged(nameof(Mode));
      }
   }

   /// <summary>
   /// Raises PropertyChanged once per name, in the order given.
   /// </summary>
   private void OnPropertyChanged(params string[] propertyNames)
   {
      foreach (var propertyName in propertyNames)
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
   }

   #region ICustomDialogViewModel

   public bool ShowCustomCloseButton { get; set; }
   public string? CustomCloseButtonText { get; set; }
   public IDialogHost? DialogHost { get; set; }

   /// <summary>
   /// Closing is allowed for every result.
   /// </summary>
   public bool OnClosing(DialogResult result)
   {
      return true;
   }

   #endregion
}
