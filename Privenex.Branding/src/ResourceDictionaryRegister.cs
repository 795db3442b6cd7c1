using System;
using System.Windows;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding
{
    /// <summary>
    /// Adds theme dictionaries and view-model data templates to one resource dictionary, the
    /// application's resources as App registers it.
    /// </summary>
    public class ResourceDictionaryRegister : IResourceDictionaryRegister
    {
        private readonly ResourceDictionary _resources;

        public ResourceDictionaryRegister(ResourceDictionary resources)
        {
            _resources = resources ?? throw new ArgumentNullException(nameof(resources));
        }

        /// <summary>
        /// Merged last, so its keys take precedence over those of the dictionaries added before.
        /// </summary>
        public void AddResourceDictionary(Uri source)
        {
            _resources.MergedDictionaries.Add(new ResourceDictionary { Source = source });
        }

        /// <summary>
        /// Shows each TViewModel through a new TView; a second call for the same view model
        /// replaces the first.
        /// </summary>
        public void RegisterDataTemplate<TView, TViewModel>()
        {
            var template = new DataTemplate(typeof(TViewModel))
            {
                VisualTree = new FrameworkElementFactory(typeof(TView))
            };
            template.Seal();
            _resources[template.DataTemplateKey] = template;
        }
    }
}
