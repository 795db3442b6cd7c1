/*
 * Extension helpers that turn Prism navigation parameters into GlobalNavigationParameters and
 * fetch the shared navigation lock from a context. A null argument throws ArgumentNullException.
 */
using System;
using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.Common.Navigation
{
    public static class GlobalNavigationExtensions
    {
        public static GlobalNavigationParameters ToGlobalNavigationParameters(this NavigationParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            return GlobalNavigationParameters.CreateFrom(parameters);
        }

        public static AsyncLock GetGlobalNavigationLock(this NavigationContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // The parameter contents are not read, so every context yields the same static lock.
            var parameter = context.Parameters.ToGlobalNavigationParameters();
            return parameter.GlobalSequentialAsyncLock;
        }
    }
}
