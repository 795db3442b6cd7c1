/*
 * Stores input device configurations as XML files with the extension "input" in an
 * "InputConfigurations" folder under the application data folder. Loading and saving are inherited
 * from XmlFileRepository, which uses the serializer built here. Entities are typed only as
 * IInputConfiguration, so the concrete configuration classes are supplied to the serializer as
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
    internal class InputConfigurationRepository : XmlFileRepository<IInputConfiguration>
    {
        private const string InputConfigurationFolderName = "InputConfigurations";
        private const string InputConfigurationFileExtension = "input";

        public InputConfigurationRepository(IAppFilePaths appFilePaths) :
            base(appFilePaths.DataFolder, InputConfigurationFolderName, InputConfigurationFileExtension, CreateFileSerializer())
        {
        }

        private static XmlFileSerializer CreateFileSerializer()
        {
            // Each concrete input configuration class that is stored through this repository
            // appears in this list, which the serializer receives as its known types.
            var knownTypes = new Type[]
                {
                    typeof(DigitalInputConfiguration),
                    typeof(AdvantechInputConfiguration),
                    typeof(MccInputConfiguration),
                    typeof(PixConnectInputConfiguration),
                    typeof(Zp500NInputConfiguration),
                    typeof(HeControllerInputConfiguration),
                    typeof(ModbusInputConfiguration),
                    typeof(Epsilon3590VhrInputConfiguration)
                };

            // No surrogate provider is passed, so the serializer works only with the listed known
            // types.
            return new XmlFileSerializer(null, knownTypes);
        }
    }
}
