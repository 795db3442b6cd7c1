using System;
using System.Linq;
using Privenex.Application.Api.Commands;
using Privenex.Application.Api.Queries;
using Privenex.Application.Common.Services;
using Privenex.Application.Cameras.Services;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Devices.Services;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Methods.Factories;
using Privenex.Application.PostProcessMeasurement.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.PostProcessMeasurement.Services;
using Privenex.Application.Scripts.Services;
using Privenex.Domain.Computation;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Devices.Devices;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Scripts;
using AutoMapper;
using FluentModbus;
using MediatR;
using StructureMap;
using StructureMap.Graph;
using StructureMap.Pipeline;
using Utility.Messaging.Common;
using Utility.Messaging.Tcp;
using Utility.Messaging.Serial;
using Utility.QueueableRequest;
using CameraLibrary.Common.Utilities;
using Privenex.Domain.Devices.LightControl;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Settings;

namespace Privenex.Application
{
    public class ApplicationRegistry : Registry
    {
        private const int MaxMandatoryRequestQueueCount = 15;
        private const int MaxOptionalRequestQueueCount = 5;

        private readonly RequestQueuesConfig _requestQueuesConfig;
        private readonly object _handlerCreationLock;

        public ApplicationRegistry()
        {
            // Queue limits are fixed at construction: 15 mandatory and 5 optional requests. The
            // same config object is then registered as a singleton below.
            _requestQueuesConfig = new RequestQueuesConfig(MaxMandatoryRequestQueueCount, MaxOptionalRequestQueueCount);
            _handlerCreationLock = new object();

            For<IMediator>()
                .Use(ctx => new Mediator(new MediatorServiceProvider(ctx.GetInstance<SingleInstanceFactory>(), ctx.GetInstance<MultiInstanceFactory>())));

            // The factory closes over the resolving context but routes every lookup through the
            // shared lock.
            For<SingleInstanceFactory>()
                .Use(ctx => GetInstanceTs(ctx));

            For<MultiInstanceFactory>()
                .Use(ctx => GetAllInstancesTs(ctx));

            // Registers the exact instance built above, so every consumer shares one queue
            // configuration.
            For<RequestQueuesConfig>()
                .Use(_requestQueuesConfig)
                .Singleton();

            // Decorators

            // ********************************
            // API Handler Decorators
            // ********************************
            // Order is important. The ApiQueryHandler will unwrap any requests wrapped by QueueableQueryHandler.
            //
            For(typeof(IRequestHandler<,>)).DecorateAllWith(typeof(ApiQueryHandler<,>), FilterApiQueryHandlers);
            // DecorateAllWith wraps in registration order, so the decorator registered later sits
            // outermost. A request therefore passes through QueueableQueryHandler first and
            // reaches ApiQueryHandler already wrapped. Swapping these two lines would put the API
            // wrapper outside the queue.
            For(typeof(IRequestHandler<,>)).DecorateAllWith(typeof(QueueableQueryHandler<,>));

            // Order is important. The ApiCommandHandler will unwrap any requests wrapped by QueueableCommandHandler.
            //
            For(typeof(IRequestHandler<>)).DecorateAllWith(typeof(ApiCommandHandler<>), FilterApiCommandHandlers);
            // Same ordering rule as for queries. QueueableCommandHandler becomes the outer
            // decorator, and ApiCommandHandler only wraps handlers that pass
            // FilterApiCommandHandlers.
            For(typeof(IRequestHandler<>)).DecorateAllWith(typeof(QueueableCommandHandler<>));


            // ********************************
            // Other Registrations
            // ********************************

            Scan(scanner => {
                // Only handlers defined in this assembly are discovered. Handlers in other
                // assemblies must be registered explicitly to get decorated.
                scanner.TheCallingAssembly();
                scanner.AddAllTypesOf(typeof(IRequestHandler<>));
                scanner.AddAllTypesOf(typeof(IRequestHandler<,>));
            });

            For<IDeviceMessageReportingService>().Use<DeviceMessageReportingService>();
            For<IComputationOptionsFactory>().Use<ComputationOptionsFactory>();

            // ********************************
            // Common Services
            // ********************************

            For<IProbeIdGeneratorServiceInternal>().Singleton().Use<ProbeIdGeneratorService>();
            // Both interfaces resolve to the same singleton ProbeIdGeneratorService, so internal
            // and public callers share one ID sequence. Registering Use<ProbeIdGeneratorService>
            // here instead would create a second, independent instance.
            For<IProbeIdGeneratorService>().Use(c => c.GetInstance<IProbeIdGeneratorServiceInternal>());

            // ********************************
            // Camera Services
            // ********************************

            For<IStereoCameraAccessorFactory>().Use<StereoCameraAccessorFactory>();
            For<IImageBatchCollectorFactory>().Use<ImageBatchCollectorFactory>();
            // These two lines are separate registrations without Singleton, so each interface
            // yields its own OfflineStereoCameraAccessorFactory instance.
            For<IOfflineStereoCameraAccessorFactoryInternal>().Use<OfflineStereoCameraAccessorFactory>();
            For<IOfflineStereoCameraAccessorFactory>().Use<OfflineStereoCameraAccessorFactory>();
            For<IRecalibrationStereoCameraAccessorFactory>().Use<RecalibrationStereoCameraAccessorFactory>();
            For<IOpticalCameraAccessorFactoryInternal>().Use<OpticalCameraAccessorFactory>();

            // ********************************
            // Common Services
            // ********************************

            For<IDisplayCoordinatesMapperFactory>().Use<DisplayCoordinatesMapperFactory>();
            For<IFixedDisplayCoordinatesMapperFactory>().Use<FixedDisplayCoordinatesMapperFactory>();
            For<Requests.Calibration.Factories.IPerspectiveHelperServiceFactory>().Use<Calibration.Factories.PerspectiveHelperServiceFactory>();
            For<ICameraImageInfoWriterFactory>().Use<CameraImageInfoWriterFactory>();

            // ********************************
            // Methods & Measurement Services
            // ********************************

            For<IReferenceProbeDtoFactory>().Use<ReferenceProbeDtoFactory>();
            For<Requests.Methods.Services.IMeshGeneratorService>().Use<Methods.Services.MeshGeneratorService>();

            // ********************************
            // Script Services
            // ********************************

            For<ICustomValueScriptManager>().Use<CustomValueScriptManager>();
            For<IGenericScriptManager>().Use<GenericScriptManager>();

            // register Singletons last since they need others services which need to be initialized first.

            // ********************************
            // Device Services
            // ********************************

            For<IDeviceDetectionService>().Singleton().Use<DeviceDetectionService>();

            // ********************************
            // Common Services
            // ********************************

            For<IProbeInfoProvider>().Singleton().Use<ProbeInfoProvider>();
            For<IMeasurementNotificationService>().Singleton().Use<MeasurementNotificationService>();
            For<IRealtimeMeasurementNotificationService>().Singleton().Use<RealtimeMeasurementNotificationService>();

            // ********************************
            // PostProcessMeasurement Services
            // ********************************

            For<IRecordedImagesProvider>().Singleton().Use<RecordedImagesProvider>();

            // ********************************
            // Process Services
            // ********************************

            For<IBatchMeasurementController>().Singleton().Use<BatchMeasurementController>();
            For<IRawVideoWriterService>().Singleton().Use<RawVideoWriterService>();

            // ********************************
            // Calibration Services
            // ********************************

            For<IGridImagesProviderFactory>().Singleton().Use<GridImagesProviderFactory>();
            For<IGridDetectionService>().Singleton().Use<GridDetectionService>();
            For<ICameraModelImageStorageService>().Singleton().Use<CameraModelImageStorageService>();
            For<ICameraModelCalibrationService>().Singleton().Use<CameraModelCalibrationService>();
            For<IMonoCalibrationService>().Singleton().Use<MonoCalibrationService>();
            For<IStereoCalibrationImageStorageService>().Singleton().Use<StereoCalibrationImageStorageService>();
            For<IStereoPoseCalibrationService>().Singleton().Use<StereoPoseCalibrationService>();
            For<IStereoCoordinateSystemService>().Singleton().Use<StereoCoordinateSystemService>();
            For<ICylinderDetectionService>().Singleton().Use<CylinderDetectionService>();
            For<ISuccessfulCoordinateSystemDetectionFinder>().Singleton().Use<SuccessfulCoordinateSystemDetectionFinder>();
            For<IScaleValidationService>().Singleton().Use<ScaleValidationService>();
            For<IDebugImagesStorageService>().Singleton().Use<DebugImagesStorageService>();
        }

        #region Implementation

        /// <summary>
        /// Every single-handler resolution made by the mediator goes through one lock shared by
        /// this registry. So handler construction is serialized for all request types, not per
        /// type. The lock object is private because locking on ctx could block unrelated
        /// resolutions, such as resolving the Mediator itself.
        /// </summary>
        private SingleInstanceFactory GetInstanceTs(IContext ctx) => t => {

            // Make sure locking is specific to the Mediator instance and Request type. It is necessary that requests of a specific
            // type are not handled simultaneously to ommit data corruption. This is useful for camera image acquisition requests,
            // for example, which use current image data stored in a class field. It is also used to make sure background
            // measurements and livemeasurements are never handled simultaneously.
            // Do NOT lock on ctx as it may have undesired effects when resolving other instances (i.e. Mediator instance resolution)
            lock (_handlerCreationLock)
            {
                return ctx.GetInstance(t);
            }
        };


        /// <summary>
        /// Resolves all handlers for a type under the same lock as GetInstanceTs, so multi-instance
        /// resolution never overlaps single-instance resolution. The lock only covers creating the
        /// instances; the handlers run after it is released.
        /// </summary>
        private MultiInstanceFactory GetAllInstancesTs(IContext ctx) => t => {

            // Make sure locking is specific to the Mediator instance and Request type. It is necessary that requests of a specific
            // type are not handled simultaneously to ommit data corruption. This is useful for camera image acquisition requests,
            // for example, which use current image data stored in a class field.
            // Requests of handlers resolved via ctx.GetAllInstances cannot normally run in parallel due to the lock in GetInstanceTs.
            // Do NOT lock on ctx as it may have undesired effects when resolving other instances (i.e. Mediator instance resolution)
            lock (_handlerCreationLock)
            {
                return ctx.GetAllInstances(t);
            }
        };

        /// <summary>
        /// Selects only concrete handlers that also implement the open generic
        /// IApiQueryHandler&lt;,&gt;. Every other IRequestHandler&lt;,&gt; skips the API decorator
        /// but still gets the queue decorator.
        /// </summary>
        private static bool FilterApiQueryHandlers(Instance i)
        {
            return i.ReturnedType.GetInterfaces().Any(type => type.IsGenericType &&
                                                              type.GetGenericTypeDefinition() == typeof(IApiQueryHandler<,>));
        }

        /// <summary>
        /// Command counterpart of FilterApiQueryHandlers, matching on IApiCommandHandler&lt;&gt;.
        /// </summary>
        private static bool FilterApiCommandHandlers(Instance i)
        {
            return i.ReturnedType.GetInterfaces().Any(type => type.IsGenericType &&
                                                              type.GetGenericTypeDefinition() == typeof(IApiCommandHandler<>));
        }

        public static void RegisterMappings(IMapperConfigurationExpression config)
        {
            config.CreateMap<AdvantechOutputDeviceInfo, AdvantechOutputDeviceInfoDto>().ReverseMap();
            config.CreateMap<AdvantechOutputConfiguration, AdvantechAnalogOutputConfigurationDto>().ReverseMap();
            config.CreateMap<MccOutputConfiguration, MccAnalogOutputConfigurationDto>().ReverseMap();

            config.CreateMap<AdvantechInputDeviceInfo, AdvantechInputDeviceInfoDto>().ReverseMap();
            config.CreateMap<AdvantechInputConfiguration, AdvantechAnalogInputConfigurationDto>().ReverseMap();
            // Channels is skipped on the forward map, so MccAnalogInputConfigurationDto.Channels
            // is left for separate handling. ReverseMap derives its reverse from this map,
            // including the ignore.
            config.CreateMap<MccInputConfiguration, MccAnalogInputConfigurationDto>()
                .ForMember(o => o.Channels, opts => opts.Ignore()) // Ignore separate mapping.
                .ReverseMap();

            config.CreateMap<AnalogInputChannelConfiguration, AnalogInputChannelConfigurationDto>().ReverseMap();
            config.CreateMap<AnalogInputChannelConfiguration, MccAnalogInputChannelConfigurationDto>().ReverseMap();
            config.CreateMap<ComPortDeviceInfo, ComPortDeviceInfoDto>().ReverseMap();
            config.CreateMap<HpVideoConfiguration, HpVideoConfigurationDto>().ReverseMap();
            config.CreateMap<DoliConfiguration, DoliConfigurationDto>().ReverseMap();
            config.CreateMap<DigitalOutputConfiguration, DigitalOutputConfigurationDto>().ReverseMap();
            config.CreateMap<DigitalInputConfiguration, DigitalInputConfigurationDto>().ReverseMap();
            config.CreateMap<PrivenexApiConfiguration, PrivenexApiConfigurationDto>().ReverseMap();
            config.CreateMap<MercuryRtConfiguration, MercuryRtConfigurationDto>().ReverseMap();
            config.CreateMap<PixConnectInputConfiguration, PixConnectInputConfigurationDto>().ReverseMap();
            config.CreateMap<Zp500NInputConfiguration, Zp500NInputConfigurationDto>().ReverseMap();
            config.CreateMap<Epsilon3590VhrInputConfiguration, Epsilon3590VhrInputConfigurationDto>().ReverseMap();
            // The domain keeps endianness and byte swapping as two fields; the DTO folds them into
            // one of four values. For example, BigEndian with IsByteSwapped true becomes
            // BigEndianByteSwap, and mapping back splits it into BigEndian plus true.
            config.CreateMap<ModbusInputConfiguration, ModbusInputConfigurationDto>()
                .ForMember(o => o.Endianness, opts => opts.MapFrom(c => ToEndiannessDto(c.Endianness, c.IsByteSwapped)))
                .ReverseMap()
                .ForMember(o => o.Endianness, opts => opts.MapFrom(dto => ToEndianness(dto.Endianness)))
                .ForMember(o => o.IsByteSwapped, opts => opts.MapFrom(dto => IsByteSwapped(dto.Endianness)));
            // Same two-field to single-value folding as the Modbus input configuration. Keep the
            // two maps in step.
            config.CreateMap<ModbusOutputConfiguration, ModbusOutputConfigurationDto>()
                .ForMember(o => o.Endianness, opts => opts.MapFrom(c => ToEndiannessDto(c.Endianness, c.IsByteSwapped)))
                .ReverseMap()
                .ForMember(o => o.Endianness, opts => opts.MapFrom(dto => ToEndianness(dto.Endianness)))
                .ForMember(o => o.IsByteSwapped, opts => opts.MapFrom(dto => IsByteSwapped(dto.Endianness)));
            config.CreateMap<HeControllerInputConfiguration, HeControllerInputConfigurationDto>().ReverseMap();

            config.CreateMap<PulseGenOutputDeviceInfo, PulseGenOutputDeviceInfoDto>().ReverseMap();
            config.CreateMap<PulseGenOutputConfiguration, PulseGenOutputConfigurationDto>().ReverseMap();

            config.CreateMap<SerialPortOptions, ComPortDto>().ReverseMap();
            // The reverse map builds TcpServerOptions through its constructor from port and
            // datagram flag, then sets UseWebSocket. Any other settable members are still filled
            // by AutoMapper afterwards.
            config.CreateMap<TcpServerOptions, TcpServerOptionsDto>().ReverseMap().ConstructUsing(dto =>
                new TcpServerOptions(dto.PortNumber, dto.UseDatagramForBackgroundNotifications) { UseWebSocket = dto.UseWebSocket });

            // The client is built from host, port and datagram flag through the constructor, with
            // UseWebSocket set explicitly as for the server.
            config.CreateMap<TcpClientOptions, TcpClientOptionsDto>()
                .ReverseMap()
                .ConstructUsing(dto =>
                    new TcpClientOptions(dto.HostName, dto.PortNumber, dto.UseDatagramForBackgroundNotifications) { UseWebSocket = dto.UseWebSocket });
      
            
            // Interface-to-DTO mapping dispatches on the runtime type through Include. A new
            // IServerOptions implementation needs its own Include here or it will not map
            // polymorphically.
            config.CreateMap<IServerOptions, IConnectionOptionsDto>()
                .Include<TcpServerOptions, TcpServerOptionsDto>()
                .Include<SerialPortOptions, ComPortDto>()
                .ReverseMap();

            // SerialPortOptions appears under both the server and client interface maps, so a
            // serial port can serve either role.
            config.CreateMap<IClientOptions, IConnectionOptionsDto>()
                .Include<TcpClientOptions, TcpClientOptionsDto>()
                .Include<SerialPortOptions, ComPortDto>()
                .ReverseMap();

            config.CreateMap<LightControlDeviceInfo, LightControlDeviceInfoDto>().ReverseMap();
            config.CreateMap<LightControlConfiguration, LightControlConfigurationDto>().ReverseMap();

            config.CreateMap<ScaleValidationDefaultSettings, ScaleValidationDefaultSettingsDto>().ReverseMap();
            config.CreateMap<ScaleValidationOptions, ScaleValidationOptionsDto>().ReverseMap();
            config.CreateMap<RodCalibrationAdjustmentSettings, CalibrationBarDetectionSettingsDto>().ReverseMap();
            config.CreateMap<RodCalibrationAdjustmentSettings, RodCalibrationAdjustmentSettingsDto>();

            config.CreateMap<ImageStreamingOptions, ImageStreamingOptionsDto>().ReverseMap();
        }

        /// <summary>
        /// The byte-swap flag selects the ByteSwap variant of the same word order. An endianness
        /// value outside the two handled cases throws instead of defaulting.
        /// </summary>
        private static ModbusEndiannessDto ToEndiannessDto(ModbusEndianness endianness, bool isByteSwapped)
        {
            switch (endianness)
            {
                case ModbusEndianness.LittleEndian:
                    return isByteSwapped ? ModbusEndiannessDto.LittleEndianByteSwap : ModbusEndiannessDto.LittleEndian;
                case ModbusEndianness.BigEndian:
                    return isByteSwapped ? ModbusEndiannessDto.BigEndianByteSwap : ModbusEndiannessDto.BigEndian;
                default:
                    throw new ArgumentOutOfRangeException(nameof(endianness));
            }
        }

        /// <summary>
        /// Drops the swap information, because both plain and ByteSwap collapse to the same base
        /// endianness. IsByteSwapped recovers that bit separately.
        /// </summary>
        private static ModbusEndianness ToEndianness(ModbusEndiannessDto endianness)
        {
            switch (endianness)
            {
                case ModbusEndiannessDto.LittleEndian:
                case ModbusEndiannessDto.LittleEndianByteSwap:
                    return ModbusEndianness.LittleEndian;
                case ModbusEndiannessDto.BigEndian:
                case ModbusEndiannessDto.BigEndianByteSwap:
                    return ModbusEndianness.BigEndian;
                default: 
                    throw new ArgumentOutOfRangeException(nameof(endianness));
            }
        }

        /// <summary>
        /// True exactly for the two ByteSwap values. Together with ToEndianness this inverts
        /// ToEndiannessDto for all four DTO values.
        /// </summary>
        private static bool IsByteSwapped(ModbusEndiannessDto endianness) =>
            endianness == ModbusEndiannessDto.LittleEndianByteSwap || endianness == ModbusEndiannessDto.BigEndianByteSwap;

        #endregion
    }
}
