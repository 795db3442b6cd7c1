/*
 * Holds point computation settings for a view: the template width and height, a flag that keeps
 * them equal, and the selected motion type with its list of choices. Instances come only from
 * CreateFromDto, because the constructor is private, and CreateDto turns the current values back
 * into a PointComputationOptionsDto. While KeepSameSizeTemplate is on, setting either template
 * dimension copies it into the other. Every setter raises PropertyChanged only when its value
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Options
{
    public class PointComputationOptions : INotifyPropertyChanged
    {
        public int TemplateWidthPx
        {
            get => _templateWidthPx;
            set
            {
                if (_templateWidthPx == value)
                {
                    return;
                }
                _templateWidthPx = value;
                OnPropertyChanged(nameof(TemplateWidthPx));
                // The mirroring stops after one step. For example, width 32 sets height 32, whose
                // setter copies 32 back to width, finds it equal and returns.
                if (KeepSameSizeTemplate)
                {
                    TemplateHeightPx = value;
                }
            }
        }

        public int TemplateHeightPx
        {
            get => _templateHeightPx;
            set
            {
                if (_templateHeightPx == value)
                {
                    return;
                }
                _templateHeightPx = value;
                OnPropertyChanged(nameof(TemplateHeightPx));
                if (KeepSameSizeTemplate)
                {
                    TemplateWidthPx = value;
                }
            }
        }

        private int _templateWidthPx;
        private int _templateHeightPx;
        private bool _keepSameSizeTemplate;

        public bool KeepSameSizeTemplate
        {
            get => _keepSameSizeTemplate;
            set
            {
                if (_keepSameSizeTemplate == value)
                {
                    return;
                }
                _keepSameSizeTemplate = value;
                OnPropertyChanged(nameof(KeepSameSizeTemplate));
                // Runs on both transitions. Turning the flag on makes height equal width at once,
                // so 32×48 becomes 32×32. Turning it off also runs the copy, and nothing is
                // mirrored back because the flag is then false.
                TemplateHeightPx = TemplateWidthPx;
            }
        }

        public MotionType SelectedMotionType
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(SelectedMotionType));
            }
        }

        public IList<KeyValuePair<MotionType, string>> AvailableMotionTypes
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(AvailableMotionTypes));
            }
        }

        public bool IsMotionTypeVisible
        {
            get;
            private set
            {
                if (field == value)
                {
                    return;
                }
                field = value;
                OnPropertyChanged(nameof(IsMotionTypeVisible));
            }
        }

        private PointComputationOptions()
        {
        }

        public static PointComputationOptions CreateFromDto(PointComputationOptionsDto dto, bool? is3D, ProbeTypeDto? probeType)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            // The initializer order matters. Width and height are set while the flag is still
            // false, so neither overwrites the other. The flag is set true only when they already
            // match, which makes its copy a no-op.
            var result = new PointComputationOptions
            {
                TemplateWidthPx = dto.TemplateSizePx.Width,
                TemplateHeightPx = dto.TemplateSizePx.Height,
                KeepSameSizeTemplate = dto.TemplateSizePx.Width == dto.TemplateSizePx.Height,
                IsMotionTypeVisible = is3D != null && probeType != null,
                SelectedMotionType = dto.MotionType
            };
            // Unless both is3D and probeType are given, the motion type stays hidden and
            // AvailableMotionTypes is left null.
            if (is3D != null && probeType != null)
            {
                result.AvailableMotionTypes = dto.GetAvailableMotionTypes(is3D.Value, probeType.Value);
            }
            return result;
        }

        /// <summary>
        /// Builds a fresh DTO from the two dimensions and the selected motion type. The same-size
        /// flag and the available list are not carried over.
        /// </summary>
        public PointComputationOptionsDto CreateDto() => new()
        {
            TemplateSizePx = new GalriNor.Types.Geometry.Size2I(TemplateWidthPx, TemplateHeightPx),
            MotionType = SelectedMotionType
        };

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion
    }
}
