/*
 * Default scale validation settings; Options starts as a fresh instance, so it is not null by
 * default.
 */
namespace Privenex.Application.Requests.Calibration.Dtos {
    public class ScaleValidationDefaultSettingsDto {
        public bool UseCertifiedGrid { get; set; }
        public ScaleValidationOptionsDto Options { get; set; } = new ScaleValidationOptionsDto();
    }
}
