/*
 * Checks that a digital input device and a Modbus input device, started from mapped configuration
 * DTOs, connect to and read from local peers, and that the StopInputDevices command halts both. A
 * TcpListener on a loopback port chosen by the OS acts as the digital peer. A Modbus TCP server on
 * a free port acts as the Modbus peer and holds input register 0. Both devices come from the
 * container's InputDeviceLocator, and the final assertions expect the stop command sent through
 * the mediator to affect those same instances.
 */
using System.Net;
using System.Net.Sockets;
using AutoMapper;
using FluentModbus;
using Privenex.Application.Requests.Devices.Commands;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Xunit;

namespace Privenex.Application.Tests
{
    /// <summary>Device jobs that the other device tests leave out.</summary>
    public class DevicesJobsTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public DevicesJobsTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task TestedInputConnectionsReachTheirPeers_AndStopInputDevicesStopsThem()
        {
            // Port 0 lets the OS pick a free port; the device reads it back from LocalEndpoint
            // when the configuration is built.
            var digitalPeer = new TcpListener(IPAddress.Loopback, 0);
            digitalPeer.Start();
            using var modbusPeer = new ModbusTcpServer();
            var modbusPort = DevicesRuntimeTests.FreePort();
            modbusPeer.Start(new IPEndPoint(IPAddress.Loopback, modbusPort));
            modbusPeer.GetInputRegisters().SetBigEndian<short>(0, 21);

            // What TestDigitalInputConnection and TestModbusInputConnection do behind their licence check.
            var mapper = _f.Container.GetInstance<IMapper>();
            var locate = _f.Container.GetInstance<InputDeviceLocator>();
            var digital = locate(InputDeviceNames.DigitalInput);
            await digital.StartAsync(mapper.Map<DigitalInputConfiguration>(new DigitalInputConfigurationDto
                { ValueCount = 1, ConnectionOptions = new TcpClientOptionsDto { HostName = "127.0.0.1", PortNumber = ((IPEndPoint)digitalPeer.LocalEndpoint).Port } }));
            // Waits at most 5 s for the device's connection, so a device that never connects fails
            // the test instead of hanging it.
            using var accepted = await digitalPeer.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var modbus = locate(InputDeviceNames.ModbusInput);
            await modbus.StartAsync(mapper.Map<ModbusInputConfiguration>(new ModbusInputConfigurationDto
            {
                DeviceAddress = 1, ValueCount = 1, RegisterType = ModbusRegisterTypeDto.Input, DataType = ModbusDataTypeDto.Int16, Endianness = ModbusEndiannessDto.BigEndian,
                ConnectionOptions = new TcpClientOptionsDto { HostName = "127.0.0.1", PortNumber = modbusPort }, ValueMultiplicationFactors = new List<double> { 2 },
            }));
            // The value is read explicitly before the check: register 0 holds 21, and the factor 2
            // makes the channel value 42.
            modbus.ReadChannels();
            Assert.Equal(42, modbus.Channels.Single().LastValue);

            await _f.Mediator.Send(new StopInputDevices());
            Assert.False(digital.IsRunning || modbus.IsRunning);
            // A read that returns 0 bytes means the stopped digital device closed its side of the
            // connection; the timeout turns a connection left open into a failure.
            Assert.Equal(0, await accepted.GetStream().ReadAsync(new byte[1]).AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
            // The listener is not in a using, so it is stopped by hand.
            digitalPeer.Stop();
        }
    }
}
