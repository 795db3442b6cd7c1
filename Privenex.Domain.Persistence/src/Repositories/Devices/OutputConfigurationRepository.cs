/*
 * Stores output device configurations as XML files with the extension "output" in an
 * "OutputConfigurations" folder under the application data folder. Loading and saving are
 * inherited from XmlFileRepository, which uses the serializer built here. Entities are typed only
 * as IOutputConfiguration, so the concrete configuration classes are supplied to the serializer as
 * known types.
 */
using System;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Persistence.Repositories;
using Privenex.Domain.Repositories;

namespace Privenex.Domain.Persistence.Repositories.Devices
{
    internal class OutputConfigurationRepository : XmlFileRepository<IOutputConfiguration>
    {
        private const string OutputConfigurationFolderName = "OutputConfigurations";
        private const string OutputConfigurationFileExtension = "output";
        
        public OutputConfigurationRepository(IAppFilePaths appFilePaths) : 
            base(appFilePaths.DataFolder, OutputConfigurationFolderName, OutputConfigurationFileExtension, CreateFileSerializer())
        {
        }

        private static XmlFileSerializer CreateFileSerializer()
        {
            // Each concrete output configuration class that is stored through this repository
            // appears in this list, which the serializer receives as its known types.
            var knownTypes = new Type[]
                {
                    typeof(AdvantechOutputConfiguration),
                    typeof(MccOutputConfiguration),
                    typeof(HpVideoConfiguration),
                    typeof(DoliConfiguration),
                    typeof(MercuryRtConfiguration),
                    typeof(DigitalOutputConfiguration),
                    typeof(PrivenexApiConfiguration),
                    typeof(PulseGenOutputConfiguration),
                    typeof(ModbusOutputConfiguration)
                };

            // No surrogate provider is passed, so the serializer works only with the listed known
            // types.
            return new XmlFileSerializer(null, knownTypes);
        }
    }
}
