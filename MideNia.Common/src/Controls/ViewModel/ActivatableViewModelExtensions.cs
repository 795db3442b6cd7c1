/*
 * Extension methods that activate or deactivate every view model in a list concurrently. Each
 * one's OnActivateAsync or OnDeactivateAsync is awaited and its IsActivated flag kept in step. The
 * Nullable variants skip null entries, which the other two would dereference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MideNia.Common.Controls.ViewModel
{
    public static class ActivatableViewModelExtensions
    {
        public static async Task ActivateAllAsync(this IReadOnlyList<IActivatableViewModel> viewModels)
        {
            await Task.WhenAll(viewModels.Select(async vm =>
            {
                await vm.OnActivateAsync().ConfigureAwait(true);
                // Set only after this view model's own activation completes, so a failed
                // OnActivateAsync leaves it false; ConfigureAwait(true) resumes on the captured
                // context before the write.
                vm.IsActivated = true;
            }));
        }

        public static async Task ActivateAllNullableAsync(this IReadOnlyList<IActivatableViewModel> viewModels)
        {
            await Task.WhenAll(viewModels.Select(async vm =>
            {
                if (vm != null)
                {
                    await vm.OnActivateAsync().ConfigureAwait(true);
                    vm.IsActivated = true;
                }
            }));
        }

        public static async Task DeactivateAllAsync(this IReadOnlyList<IActivatableViewModel> viewModels)
        {
            // All flags are cleared before any OnDeactivateAsync starts, so no view model still
            // reports active while the others are deactivating.
            foreach (var viewModel in viewModels)
            {
                viewModel.IsActivated = false;
            }

            await Task.WhenAll(viewModels.Select(async vm =>
            {
                await vm.OnDeactivateAsync().ConfigureAwait(true);
            }));
        }

        public static async Task DeactivateAllNullableAsync(this IReadOnlyList<IActivatableViewModel> viewModels)
        {
            foreach (var viewModel in viewModels)
            {
                if (viewModel != null)
                {
                    viewModel.IsActivated = false;
                }
            }

            await Task.WhenAll(viewModels.Select(async vm =>
            {
                if (vm != null)
                {
                    await vm.OnDeactivateAsync().ConfigureAwait(true);
                }
            }));
        }
    }
}
