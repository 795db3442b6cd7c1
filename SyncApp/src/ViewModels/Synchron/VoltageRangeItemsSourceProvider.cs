/*
 * Takes the generic enum items for the voltage ranges and fills each one's SuffixText with its
 * range in volts before returning the same list.
 */
using SyncApp.Domain.Commands.Synchron.Parameters;
using SyncApp.ViewModels.Common;

namespace SyncApp.ViewModels.Synchron;

public class VoltageRangeItemsSourceProvider(IEnumValueItemsSourceProvider<SynchronVoltageRange> provider)
{
    private readonly IEnumValueItemsSourceProvider<SynchronVoltageRange> _provider = provider;

    public IList<EnumValueInfo<SynchronVoltageRange>> GetItemSource()
    {
        var synchronVoltageRanges = _provider.GetItemsSource();
        
        foreach (EnumValueInfo<SynchronVoltageRange> info in synchronVoltageRanges)
        {
            switch (info.Value)
            {
                // Range0to2Point5V shares its branch with default, so any other value also shows
                // 0–2.5 V.
                case SynchronVoltageRange.Range0to2Point5V:
                default:
                    info.SuffixText = "0–2.5 V";
                    break;
                case SynchronVoltageRange.Range0to4Point5V:
                    info.SuffixText = "0–4.5 V";
                    break;
                case SynchronVoltageRange.Range0to15V:
                    info.SuffixText = "0–15 V";
                    break;
            }
        }

        // The items were changed in place, so the provider's list itself carries the suffixes.
        return synchronVoltageRanges;
    }
}
