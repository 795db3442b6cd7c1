using System;
using System.Globalization;
using System.Resources;

namespace Privenex.Infrastructure
{
    /// <summary>
    /// An error whose text is a resource: the exception message is the invariant text for the log,
    /// <see cref="UiMessage"/> the text in the user's language.
    /// </summary>
    public class LocalizableException : Exception
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _resourceName;

        public LocalizableException(ResourceManager resourceManager, string resourceName, Exception innerException = null)
            : base(StringsHelper.GetDefault(resourceManager, resourceName), innerException)
        {
            _resourceManager = resourceManager;
            _resourceName = resourceName;
        }

        public string UiMessage => _resourceManager.GetString(_resourceName, CultureInfo.CurrentUICulture) ?? Message;
    }
}
