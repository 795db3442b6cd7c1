using Privenex.Application.Requests.Methods.Dtos;
using PropertyChanged;
using System.ComponentModel;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Specimen-specific method options.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SpecimenAiDetectionOptions : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets whether AI detection is executed automatically when method tracking starts.
        /// </summary>
        public bool DetectAtStart { get; set; }

        /// <summary>
        /// Creates option state from a method specimen AI detection DTO.
        /// </summary>
        public static SpecimenAiDetectionOptions CreateFromDto(SpecimenAiDetectionOptionsDto dto)
        {
            // Uses the same mapping as UpdateFromDto, so both paths stay in step when fields are
            // added.
            var options = new SpecimenAiDetectionOptions();
            options.UpdateFromDto(dto);
            return options;
        }

        /// <summary>
        /// Creates a DTO representation of the method specimen AI detection options.
        /// </summary>
        public SpecimenAiDetectionOptionsDto CreateDto()
        {
            return new SpecimenAiDetectionOptionsDto
            {
                DetectAtStart = DetectAtStart
            };
        }

        /// <summary>
        /// Updates method specimen AI detection options from a DTO.
        /// </summary>
        public void UpdateFromDto(SpecimenAiDetectionOptionsDto dto)
        {
            // Only DetectAtStart is stored; a null dto throws NullReferenceException here.
            DetectAtStart = dto.DetectAtStart;
        }
    }
}
