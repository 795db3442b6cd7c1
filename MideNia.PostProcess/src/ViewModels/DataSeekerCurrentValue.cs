/*
 * Immutable payload for a data-seeker change. The camera panel shows the image at DomainIndex and
 * holds a deferral from DeferralSource while it refreshes.
 */
using Nito.AsyncEx;

namespace MideNia.PostProcess.ViewModels
{
    public class DataSeekerCurrentValue
    {
        public DataSeekerCurrentValue(int domainIndex, int localIndex, IDeferralSource deferralSource)
        {
            DomainIndex = domainIndex;
            LocalIndex = localIndex;
            DeferralSource = deferralSource;
        }

        public int DomainIndex { get; }
        public int LocalIndex { get; }

        public IDeferralSource DeferralSource { get; }
    }
}
