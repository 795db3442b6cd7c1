/*
 * Contract for navigation parameters that carry a camera model identifier.
 */
namespace Privenex.WpfUtils;

public interface ICameraModelNavigationParameter
{
  string CameraModelId { get; }
}
