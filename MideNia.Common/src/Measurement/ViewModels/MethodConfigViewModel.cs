/*
 * Wraps a method configuration DTO for binding. The editable properties write straight into the
 * DTO and raise PropertyChanged only when the value differs. The DTO is changed in place, so
 * whoever holds the same object sees every edit. The plane-offset values and the camera text are
 * recomputed from the DTO on every read and never raise change notifications.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Measurement.ViewModels
{
    public class MethodConfigViewModel : INotifyPropertyChanged
    {
        private readonly MethodConfigDtoBase _dto;

        /// <summary>
        /// The dto must not be null, because every property except UnitName reads it.
        /// </summary>
        public MethodConfigViewModel(MethodConfigDtoBase dto, string unitName)
        {
            UnitName = unitName;
            _dto     = dto;
        }

        public string UnitName { get; }

        public string MethodNotes
        {
            get => _dto.MethodNotes;
            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as an edit.
                if (string.Equals(MethodNotes, value, StringComparison.Ordinal))
                {
                    return;
                }

                _dto.MethodNotes = value;
                OnPropertyChanged();
            }
        }

        public bool IsResultsSavingActive
        {
            get => _dto.IsResultsSavingActive;
            set
            {
                if (IsResultsSavingActive == value)
                {
                    return;
                }

                _dto.IsResultsSavingActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three plane-offset properties share DistanceToMeasuringPlane. Only the one matching
        /// PlaneOffsetType is non-null. Thickness and diameter double it, e.g. 1.5 gives a
        /// thickness of 3.0.
        /// </summary>
        public decimal?  SpecimenThickness =>
            _dto.PlaneOffsetType != PlaneOffsetTypeDto.FlatSpecimenThickness
                ? null
                : _dto.DistanceToMeasuringPlane * 2;

        /// <summary>
        /// This is non-null only for RoundSpecimenDiameter; for example, a distance of 2.5 gives a
        /// diameter of 5.0.
        /// </summary>
        public decimal?  SpecimenDiameter => _dto.PlaneOffsetType != PlaneOffsetTypeDto.RoundSpecimenDiameter
            ? null
            : _dto.DistanceToMeasuringPlane * 2;

        /// <summary>
        /// The stored distance is returned unchanged, and only when the offset type is
        /// DistanceToMeasuringPlane.
        /// </summary>
        public decimal?  DistanceToMeasuringPlane => _dto.PlaneOffsetType != PlaneOffsetTypeDto.DistanceToMeasuringPlane
            ? null
            : _dto.DistanceToMeasuringPlane;

        public int RecordedMeasurementCount
        {
            get => _dto.RecordedMeasurementCount;
            set
            {
                if (RecordedMeasurementCount == value)
                {
                    return;
                }

                _dto.RecordedMeasurementCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cameras are listed one per line; two entries give two lines, and an empty list gives an
        /// empty string.
        /// </summary>
        public string CameraDescriptions => string.Join(Environment.NewLine, _dto.Cameras);

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
