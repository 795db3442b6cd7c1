using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Resources;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Model class for the options of vector display.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class VectorDisplayOptions : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the type of the displayed vectors.
        /// </summary>
        public DisplayedVectorTypeDto DisplayedVectorType { get; set; }

        /// <summary>
        /// Gets whether the vectors are displayed.
        /// </summary>
        public bool AreVectorsDisplayed => DisplayedVectorType != DisplayedVectorTypeDto.None;

        /// <summary>
        /// Gets the warning message corresponding to the selected vector type, or null if the type is correctly used.
        /// </summary>
        public string? VectorTypeWarningMessage
        {
            get
            {
                // The warning depends on both the vector type and UsedProbeTypes, so changing
                // either can change the message.
                return DisplayedVectorType switch
                {
                    DisplayedVectorTypeDto.None => null,
                    DisplayedVectorTypeDto.Displacement => null,
                    DisplayedVectorTypeDto.Strain => Strings.VectorTypeStrainWarning,
                    DisplayedVectorTypeDto.Velocity => Strings.VectorTypeVelocityWarning,
                    DisplayedVectorTypeDto.Acceleration => Strings.VectorTypeAccelerationWarning,
                    _ => throw new ArgumentOutOfRangeException("DisplayedVectorType"),
                };
            }
        }

        /// <summary>
        /// Gets or sets a multiplier for the vectors.
        /// </summary>
        public double VectorMultiplier { get; set; }

        /// <summary>
        /// Gets or sets the probe types present in the currently loaded method.
        /// </summary>
        public IReadOnlyList<ProbeTypeDto> UsedProbeTypes { get; set; } = Array.Empty<ProbeTypeDto>();

        /// <summary>
        /// Updates this options from a DTO.
        /// </summary>
        /// <param name="dto">The DTO containing the new state.</param>
        public void UpdateFromDto(MethodVectorOptionsDto dto)
        {
            // UsedProbeTypes is not part of the DTO and stays unchanged here.
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            DisplayedVectorType = dto.DisplayedVectorType;
            VectorMultiplier = dto.VectorMultiplier;
        }

        /// <summary>
        /// Creates a DTO corresponding to this options.
        /// </summary>
        /// <returns>The created DTO.</returns>
        public MethodVectorOptionsDto CreateDto()
        {
            return new MethodVectorOptionsDto
            {
                DisplayedVectorType = DisplayedVectorType,
                VectorMultiplier = VectorMultiplier
            };
        }
    }
}
