/*
 * Backs a dialog that asks for the name under which a detail camera alignment calibration is
 * saved, starting from a suggested name. Validation happens only in OnClosing for non-negative
 * results: the name must not be blank and must not match an existing calibration name, ignoring
 * case. Any messages go into ValidationErrors, and HasErrors follows from that text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PropertyChanged;

using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

using MideNia.Calibration.Resources;


// ReSharper disable All

#pragma warning disable 67, 618

namespace MideNia.Calibration.ViewModels
{
   [AddINotifyPropertyChangedInterface]
   public class SaveDetailCameraAlignmentCalibrationDialogVm :ICustomDialogViewModel
   { 
      private readonly IReadOnlyList<string> _availableCalibrationNames;

      public SaveDetailCameraAlignmentCalibrationDialogVm(string suggestedName, IReadOnlyList<string> availableCalibrationNames){
         _availableCalibrationNames = availableCalibrationNames;
         CalibrationName = suggestedName;
      }

      public string CalibrationName { get; set; }

      #region Validation

      /// <summary>
      /// Recomputed from ValidationErrors; the DependsOn attribute makes PropertyChanged.Fody
      /// notify both together.
      /// </summary>
      [DependsOn(nameof(ValidationErrors))] public bool HasErrors => !string.IsNullOrEmpty(ValidationErrors);

      public string ValidationErrors { get; private set; }

      #endregion Validation

   
      #region ICustomDialogViewModel

      public bool ShowCustomCloseButton { get; set; }
      public string CustomCloseButtonText { get; set; }
      public IDialogHost DialogHost { get; set; }
        
      public bool OnClosing(DialogResult result)
      {
         // There is no unchanged-name shortcut here, so keeping a suggested name that is already
         // listed fails validation.
         if (result.IsNegative())
            return true;

         var validationErrors = new List<string>();
         if (string.IsNullOrWhiteSpace(CalibrationName))
            validationErrors.Add(Strings.SaveDetailCameraAlignmentCalibrationEmpty);

         if (_availableCalibrationNames.Contains(CalibrationName, StringComparer.OrdinalIgnoreCase))
            validationErrors.Add(Strings.SaveDetailCameraAlignmentCalibrationExists);

         // Empty when both checks pass, which makes the method return true.
         ValidationErrors = string.Join(Environment.NewLine, validationErrors);

         return !HasErrors;
      }
      #endregion ICustomDialogViewModel

   }
}
