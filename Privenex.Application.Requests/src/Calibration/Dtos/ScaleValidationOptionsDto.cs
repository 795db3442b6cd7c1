/*
 * Holds the certified length and image count for a scale validation.
 */
namespace Privenex.Application.Requests.Calibration.Dtos {
    public class ScaleValidationOptionsDto {
        public double CertifiedLength { get; set; }
        public int ImageCount { get; set; }
    }
}
