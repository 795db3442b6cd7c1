/*
 * Settings entity for custom value scripts whose only serialized member is the script template
 * text. A newly constructed instance fills that text from the embedded resource. A deserialized
 * one gets it from stored data, because the serializer skips constructors.
 */
namespace Privenex.Domain.Scripts
{
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;

    using Common;

    [DataContract(Name = "CustomValueScriptSettings", Namespace = "")]
    public class CustomValueScriptSettings : ISerializableEntity
    {
        private const string TemplateFileName = "CustomValueTemplate.txt";

        public CustomValueScriptSettings()
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            // Single throws if no manifest resource name, or more than one, ends with the template
            // file name.
            var templateResourceName = executingAssembly.GetManifestResourceNames().Single(str => str.EndsWith(TemplateFileName));

            using (var resourceStream = executingAssembly.GetManifestResourceStream(templateResourceName))
            {
                // A null stream returns early and leaves ScriptTemplateCode null.
                if (resourceStream == null)
                {
                    return;
                }

                using (var stremReader = new StreamReader(resourceStream))
                {
                    this.ScriptTemplateCode = stremReader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// A fixed Id, so every instance of these settings has the same identity.
        /// </summary>
        public string Id => "CustomValueScripts";

        public bool PreventSerialization { get; set; }

        [DataMember(Name = nameof(ScriptTemplateCode))]
        public string ScriptTemplateCode { get; set; }
    }
}
