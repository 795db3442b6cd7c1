/*
 * Copies WPF Binding and MultiBinding objects into new instances by setting each listed property
 * from the source. Only the settings named in the initialisers are transferred; everything else
 * keeps its default on the new object. Reference-typed settings such as Converter, Path and
 * FallbackValue are assigned, not deep-copied, so the clone and the source share those objects. A
 * new instance is unsealed, so the copy can be modified even when the source binding is already in
 * use.
 */
using System.Windows.Data;

namespace HelixHelper.Extensions
{
    internal static class BindingExtensions
    {
        /// <summary>
        /// Source, RelativeSource and ElementName are not among the copied properties, so the clone
        /// starts with their defaults and the caller must set them when they matter.
        /// </summary>
        public static Binding Clone(this Binding binding)
        {
            return new Binding
            {
                AsyncState = binding.AsyncState,
                BindingGroupName = binding.BindingGroupName,
                BindsDirectlyToSource = binding.BindsDirectlyToSource,
                Converter = binding.Converter,
                ConverterCulture = binding.ConverterCulture,
                ConverterParameter = binding.ConverterParameter,
                Delay = binding.Delay,
                FallbackValue = binding.FallbackValue,
                IsAsync = binding.IsAsync,
                Mode = binding.Mode,
                NotifyOnSourceUpdated = binding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = binding.NotifyOnTargetUpdated,
                NotifyOnValidationError = binding.NotifyOnValidationError,
                Path = binding.Path,
                StringFormat = binding.StringFormat,
                TargetNullValue = binding.TargetNullValue,
                UpdateSourceExceptionFilter = binding.UpdateSourceExceptionFilter,
                UpdateSourceTrigger = binding.UpdateSourceTrigger,
                ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
                ValidatesOnExceptions = binding.ValidatesOnExceptions,
                ValidatesOnNotifyDataErrors = binding.ValidatesOnNotifyDataErrors,
                XPath = binding.XPath
            };
        }

        /// <summary>
        /// The child bindings are not copied, so the returned MultiBinding has an empty Bindings
        /// collection and the caller must add the children again before use.
        /// </summary>
        public static MultiBinding Clone(this MultiBinding multiBinding)
        {
            return new MultiBinding
            {
                BindingGroupName = multiBinding.BindingGroupName,
                Converter = multiBinding.Converter,
                ConverterCulture = multiBinding.ConverterCulture,
                ConverterParameter = multiBinding.ConverterParameter,
                Delay = multiBinding.Delay,
                FallbackValue = multiBinding.FallbackValue,
                Mode = multiBinding.Mode,
                NotifyOnSourceUpdated = multiBinding.NotifyOnSourceUpdated,
                NotifyOnTargetUpdated = multiBinding.NotifyOnTargetUpdated,
                NotifyOnValidationError = multiBinding.NotifyOnValidationError,
                StringFormat = multiBinding.StringFormat,
                TargetNullValue = multiBinding.TargetNullValue,
                UpdateSourceExceptionFilter = multiBinding.UpdateSourceExceptionFilter,
                UpdateSourceTrigger = multiBinding.UpdateSourceTrigger,
                ValidatesOnDataErrors = multiBinding.ValidatesOnDataErrors,
                ValidatesOnExceptions = multiBinding.ValidatesOnExceptions,
                ValidatesOnNotifyDataErrors = multiBinding.ValidatesOnNotifyDataErrors
            };
        }
    }
}
