// Stand-in for Utils.Wpf, which no registry here serves: adds resource dictionaries and view-for-view-model templates to the application's resources.
using System;

namespace Utils.Wpf.Common.Generic
{
    public interface IResourceDictionaryRegister
    {
        void AddResourceDictionary(Uri source);

        /// <summary>
        /// Shows a TViewModel as a TView wherever it is the content.
        /// </summary>
        void RegisterDataTemplate<TView, TViewModel>();
    }
}
