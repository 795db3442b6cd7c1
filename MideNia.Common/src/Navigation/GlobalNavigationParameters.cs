/*
 * Holds a single process-wide AsyncLock: every instance returns the same static lock, so
 * navigation code that takes it runs one at a time. CreateFrom checks only for null, and
 * ToNavigationParameter returns empty parameters.
 */
using System;
using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.Common.Navigation
{
    public class GlobalNavigationParameters
    {
        private static readonly AsyncLock PrivateGlobalSequentialAsyncLock = new AsyncLock();

        public AsyncLock GlobalSequentialAsyncLock => PrivateGlobalSequentialAsyncLock;

        internal static GlobalNavigationParameters CreateFrom(NavigationParameters pars)
        {
            if (pars == null)
            {
                throw new ArgumentNullException(nameof(pars));
            }

            return new GlobalNavigationParameters();
        }

        public NavigationParameters ToNavigationParameter()
        {
            return new NavigationParameters();
        }
    }
}
