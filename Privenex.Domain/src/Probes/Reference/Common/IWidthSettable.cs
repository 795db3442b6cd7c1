/*
 * Sets a single uniform decimal width, together with a value converter.
 */
using Privenex.Domain.Methods.ValueConverters;

namespace Privenex.Domain.Probes.Reference.Common;

public interface IWidthSettable : IApiSettable
{
    void SetUniformWidth(decimal uniformWidth, IValueConverter valueConverter);
}
