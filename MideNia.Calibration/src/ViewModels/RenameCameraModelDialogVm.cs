/*
 * Backs a rename dialog for a camera model and checks the edited name only when the dialog closes
 * with a non-negative result. The constructor records the starting name and the existing names.
 * OnClosing checks the new name against both and writes any messages into ValidationErrors, from
 * which HasErrors is derived.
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
    public class RenameCameraModelDialogVm : ICustomDialogViewModel
    {
        private readonly IReadOnlyList<string> _availableCameraModelNames;
        private readonly string _originalName;

        public RenameCameraModelDialogVm(string cameraModelName, IReadOnlyList<string> availableCameraModelNames)
        {
            _availableCameraModelNames = availableCameraModelNames;
            _originalName = cameraModelName;
            
            CameraModelName = cameraModelName;
        }

        public string CameraModelName { get; set; }
            
        #region Validation

        /// <summary>
        /// The DependsOn attribute lets PropertyChanged.Fody raise a change for HasErrors whenever
        /// ValidationErrors is set.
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
            // A negative result or an unchanged name (exact ordinal match) passes without
            // validation, and ValidationErrors keeps its previous value.
            if (result.IsNegative() || _originalName == CameraModelName)
                return true;
            
            var validationErrors = new List<string>();
            if (string.IsNullOrWhiteSpace(CameraModelName))
                validationErrors.Add(Strings.RenameCameraModelEmpty);

            // NOTICE If it's an actual rename check whether the name exists
            if (_availableCameraModelNames.Contains(CameraModelName, StringComparer.OrdinalIgnoreCase))
                validationErrors.Add(Strings.RenameCameraModelExists);

            // Messages are joined one per line; with none collected the text is empty, so
            // HasErrors becomes false.
            ValidationErrors = string.Join(Environment.NewLine, validationErrors);
            
            return !HasErrors;
        }
        #endregion ICustomDialogViewModel
    }
}
