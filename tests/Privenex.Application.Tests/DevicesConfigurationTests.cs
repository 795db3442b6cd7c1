/*
 * Round-trips device configurations through the mediator handlers and the AutoMapper maps,
 * comparing DTOs by their JSON text. Output devices are loaded, edited, saved and reloaded through
 * their handlers. Input device handlers throw InvalidOperationException under the fixture's
 * licence, so their mapping and storage are run directly through IMapper and the input repository.
 * A theory checks how the four Modbus endianness DTO values split into a byte order and a swap
 * flag. The last test has validation drop a configuration file that cannot be read.
 */
using AutoMapper;
using MediatR;
using Newtonsoft.Json;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Application.Requests.Devices.Commands.AnalogOutput;
using Privenex.Application.Requests.Devices.Commands.DigitalInput;
using Privenex.Application.Requests.Devices.Commands.DigitalOutput;
using Privenex.Application.Requests.Devices.Commands.Doli;
using Privenex.Application.Requests.Devices.Commands.HpVideoOutput;
using Privenex.Application.Requests.Devices.Commands.MercuryRt;
using Privenex.Application.Requests.Devices.Commands.ModbusInput;
using Privenex.Application.Requests.Devices.Commands.ModbusOutput;
using Privenex.Application.Requests.Devices.Commands.PrivenexApi;
using Privenex.Application.Requests.Devices.Commands.PulseGenOutput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using Privenex.Application.Requests.Devices.Queries.DigitalOutput;
using Privenex.Application.Requests.Devices.Queries.Doli;
using Privenex.Application.Requests.Devices.Queries.HpVideoOutput;
using Privenex.Application.Requests.Devices.Queries.MercuryRT;
using Privenex.Application.Requests.Devices.Queries.ModbusInput;
using Privenex.Application.Requests.Devices.Queries.ModbusOutput;
using Privenex.Application.Requests.Devices.Queries.PrivenexApi;
using Privenex.Application.Requests.Devices.Queries.PulseGenOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using FluentModbus;
using Utility.Messaging.Serial;
using Utility.Messaging.Tcp;
using Utility.Messaging.Protocols.ZP500N;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Device configurations saved and loaded through the handlers and ApplicationRegistry's maps.</summary>
    public class DevicesConfigurationTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public DevicesConfigurationTests(AppFixture fixture) => _f = fixture;

        /// <summary>
        /// Comparing JSON checks every property that Newtonsoft serializes, nested options and
        /// lists included, without relying on the DTOs' equality.
        /// </summary>
        private static string Json(object o) => JsonConvert.SerializeObject(o);

        /// <summary>Loads the defaults (nothing is saved yet), edits them, saves, and loads again.</summary>
        private async Task RoundTrip<TDto>(Func<TDto, IRequest> save, IRequest<TDto> load, Action<TDto> edit)
        {
            var dto = await _f.Mediator.Send(load);
            edit(dto);
            await _f.Mediator.Send(save(dto));
            // A fresh load must serialize the same as the edited DTO, so a property that the save
            // or load mapping drops fails here.
            Assert.Equal(Json(dto), Json(await _f.Mediator.Send(load)));
        }

        [Fact]
        public async Task OutputConfigurations_LoadWhatWasSaved_AndResetForgetsIt()
        {
            // Shared connection options: TCP for the devices that take it, and a serial port for
            // those that take a COM port.
            var tcp = new TcpServerOptionsDto { PortNumber = 5021, UseWebSocket = true };
            var com = new ComPortDto { PortName = "/dev/ttyS7", BaudRate = 9600 };
            // Captured before the Modbus round trip, so the reset at the end can be checked
            // against it.
            var defaults = Json(await _f.Mediator.Send(new LoadModbusOutputConfiguration()));
            // The tuple assignments set several properties in one statement.
            await RoundTrip(d => new SaveModbusOutputConfiguration(d), new LoadModbusOutputConfiguration(), d =>
            {
                (d.RunOnApplicationStart, d.DeviceAddress, d.RegisterStartAddress, d.ValueCount, d.DataType) = (true, 3, 10, 2, ModbusDataTypeDto.Float32);
                (d.Endianness, d.ConnectionOptions, d.ValueMultiplicationFactors) = (ModbusEndiannessDto.BigEndianByteSwap, tcp, new List<double> { 1, 0.5 });
            });
            await RoundTrip(d => new SaveDigitalOutputConfiguration(d), new LoadDigitalOutputConfiguration(),
                d => (d.ValueDelimiter, d.ValueCount, d.MessagePrefix, d.IncrementSize, d.ConnectionOptions) = (";", 4, "V", 0.5, tcp));
            await RoundTrip(d => new SaveDoliConfiguration(d), new LoadDoliConfiguration(), d => (d.ComPort, d.Value2Multiplier) = (com, 100));
            await RoundTrip(d => new SaveHpVideoConfiguration(d), new LoadHpVideoConfiguration(), d => d.ComPort = com);
            await RoundTrip(d => new SaveMercuryRtConfiguration(d), new LoadMercuryRtConfiguration(), d => (d.ValueDelimiter, d.NumberLength, d.ConnectionOptions) = (",", 8, tcp));
            await RoundTrip(d => new SavePulseGenOutputConfiguration(d), new LoadPulseGenOutputConfiguration(),
                d => (d.OutputMode, d.DefaultIncrementSize, d.ConnectionOptions) = (PulseGenOutputModeDto.Differential, 0.01, com));
            await RoundTrip(d => new SavePrivenexApiConfiguration(d), new LoadPrivenexApiConfiguration(),
                d => (d.IsBinary, d.ConnectionOptions, d.MessageDelimiter) = (true, tcp, TextMessageDelimiterDto.LineFeed));
            await RoundTrip(d => new SaveAdvantechConfiguration(d), new LoadAdvantechAnalogOutputConfiguration(), d => (d.DeviceId, d.ProfileFilePath) = (2, "daq.xml"));
            await RoundTrip(d => new SaveMccConfiguration(d), new LoadMccAnalogOutputConfiguration(), d => d.DeviceId = 1);

            // Reset removes the stored Modbus output configuration, so the next load yields the
            // defaults again.
            await _f.Mediator.Send(new ResetOutputDeviceConfiguration(OutputDeviceNames.ModbusOutput));
            Assert.Equal(defaults, Json(await _f.Mediator.Send(new LoadModbusOutputConfiguration())));
        }

        [Fact]
        public async Task InputConfigurationHandlersRefuseUnderTheLicenceStandIn_TheRepositoryAndMapsBehindThemKeepEveryType()
        {
            // An active Modbus input over TCP with little-endian, byte-swapped registers and two
            // multiplication factors, mapped to the DTO the handlers would receive.
            var modbus = new ModbusInputConfiguration { IsActive = true, DeviceAddress = 4, ValueCount = 2, Endianness = ModbusEndianness.LittleEndian, IsByteSwapped = true,
                RegisterType = ModbusRegisterType.Input, ConnectionOptions = new TcpClientOptions("127.0.0.1", 502, false), ValueMultiplicationFactors = new[] { 2.0, 3.0 } };
            var mapper = _f.Container.GetInstance<IMapper>();
            var modbusDto = mapper.Map<ModbusInputConfigurationDto>(modbus);
            // Every input handler refuses here, the connection tests included.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new SaveModbusInputConfiguration(modbusDto)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new LoadModbusInputConfiguration()));
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new TestModbusInputConnection(modbusDto)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => _f.Mediator.Send(new TestDigitalInputConnection(new DigitalInputConfigurationDto())));

            // What the save handlers map and store, and the load handlers read and map back.
            var repository = _f.Container.GetInstance<IRepository<IInputConfiguration>>();
            // Serial options shared by the serial-port cases.
            var com = new SerialPortOptions("/dev/ttyS3") { BaudRate = 19200 };
            (IInputConfiguration, Type)[] cases =
            {
                (modbus, typeof(ModbusInputConfigurationDto)),
                (new DigitalInputConfiguration { ValueDelimiter = "|", ValueCount = 3, ConnectionOptions = new TcpClientOptions("127.0.0.1", 7000, false) }, typeof(DigitalInputConfigurationDto)),
                (new Zp500NInputConfiguration { IsActive = true, ConnectionOptions = com, NumericFormat = Zp500NNumericFormat.FourDotOne }, typeof(Zp500NInputConfigurationDto)),
                (new Epsilon3590VhrInputConfiguration { ConnectionOptions = com }, typeof(Epsilon3590VhrInputConfigurationDto)),
                (new HeControllerInputConfiguration { ConnectionOptions = com }, typeof(HeControllerInputConfigurationDto)),
                (new PixConnectInputConfiguration { ConnectionOptions = com }, typeof(PixConnectInputConfigurationDto)),
                (new AdvantechInputConfiguration { SamplingRateHz = 1000, SampleCount = 10 }, typeof(AdvantechAnalogInputConfigurationDto)),
            };
            // The cases hold different runtime types, so the non-generic Map with explicit types
            // is used. Each case goes domain to DTO, back to domain for saving, and then from the
            // loaded entity to DTO again for comparison.
            foreach (var (config, dtoType) in cases)
            {
                var dto = mapper.Map(config, config.GetType(), dtoType);
                repository.Save((IInputConfiguration)mapper.Map(dto, dtoType, config.GetType()));
                Assert.Equal(Json(dto), Json(mapper.Map(repository.Load(config.Id), config.GetType(), dtoType)));
            }

            // Active configurations are stored now, yet the stand-in licence starts none of them.
            Assert.Empty(await _f.Mediator.Send(new StartActiveInputDevices()));
            Assert.Empty(await _f.Mediator.Send(new GetRunningInputDevices()));
            // Reset succeeds, unlike the input save and load handlers, and removes the stored
            // Modbus input entry.
            await _f.Mediator.Send(new ResetInputDeviceConfiguration(InputDeviceNames.ModbusInput));
            Assert.False(repository.Contains(InputDeviceNames.ModbusInput));
        }

        /// <summary>
        /// Each DTO value maps to one byte order plus a swap flag on both input and output
        /// configurations, and maps back to the same DTO value. For example, LittleEndianByteSwap
        /// becomes LittleEndian with IsByteSwapped true.
        /// </summary>
        [Theory]
        [InlineData(ModbusEndiannessDto.LittleEndian, ModbusEndianness.LittleEndian, false)]
        [InlineData(ModbusEndiannessDto.BigEndian, ModbusEndianness.BigEndian, false)]
        [InlineData(ModbusEndiannessDto.LittleEndianByteSwap, ModbusEndianness.LittleEndian, true)]
        [InlineData(ModbusEndiannessDto.BigEndianByteSwap, ModbusEndianness.BigEndian, true)]
        public void ModbusEndiannessFoldsIntoOneValueAndSplitsBack(ModbusEndiannessDto dto, ModbusEndianness endianness, bool swapped)
        {
            var mapper = _f.Container.GetInstance<IMapper>();
            // Input and output configurations take the same DTO endianness values and fold them
            // the same way.
            var input = mapper.Map<ModbusInputConfiguration>(new ModbusInputConfigurationDto { DeviceAddress = 1, ValueCount = 1, Endianness = dto });
            var output = mapper.Map<ModbusOutputConfiguration>(new ModbusOutputConfigurationDto { DeviceAddress = 1, ValueCount = 1, Endianness = dto });
            Assert.Equal((endianness, swapped, endianness, swapped), (input.Endianness, input.IsByteSwapped, output.Endianness, output.IsByteSwapped));
            Assert.Equal((dto, dto), (mapper.Map<ModbusInputConfigurationDto>(input).Endianness, mapper.Map<ModbusOutputConfigurationDto>(output).Endianness));
        }

        [Fact]
        public async Task ValidateMarksAnUnreadableConfigurationInvalid()
        {
            var repository = _f.Container.GetInstance<IRepository<IOutputConfiguration>>();
            // A default Doli configuration is saved first, so a file exists at the repository's
            // path for this device.
            await _f.Mediator.Send(new SaveDoliConfiguration(new DoliConfigurationDto()));
            // Overwrites the stored Doli file with text that cannot be read as a configuration.
            File.WriteAllText(repository.GetEntityFilePath(OutputDeviceNames.DoliOutput), "not a configuration");

            await _f.Mediator.Send(new ValidateInputOutputDeviceConfigurations());

            // Validation removes the unreadable entry, so it no longer appears among the stored
            // names.
            Assert.DoesNotContain(OutputDeviceNames.DoliOutput, repository.FindAll());
        }
    }
}
