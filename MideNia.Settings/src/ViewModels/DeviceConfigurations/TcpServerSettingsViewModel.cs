/*
 * Exposes a TCP server's connection options and its image streaming options as bindable
 * properties, raising PropertyChanged so bound views refresh. Two DTOs hold all of this state
 * except the two capability flags. SetDto and SetStreamingOptions replace a DTO wholesale and
 * announce every property read from it, while the individual setters write straight into the
 * current DTO. GetDto and GetStreamingOptions return those same instances, so edits made through
 * the properties appear in what callers read back. The four URIs are rebuilt on each read from the
 * port and the address captured at construction.
 */
using System;
using System.ComponentModel;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.DataTypes;
using Prism.Mvvm;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    public class TcpServerSettingsViewModel : IConnectionOptionsViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once, when the view model is created, so the URIs keep this address even if it
        /// later changes. When the lookup yields null, the URIs use "localhost".
        /// </summary>
        private readonly string _ipAddress = NetworkUtilities.GetLocalIPAddress() ?? "localhost";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private TcpServerOptionsDto Dto
        {
            get => _dto;
            set
            {
                // The comparison uses the DTO's own Equals, so a replacement equal to the current
                // DTO raises no notifications.
                if (Equals(_dto, value))
                    return;

                _dto = value;
                // Every property read from the DTO is announced, since any of them may differ in
                // the new instance. CanUseDatagrams and CanUseWebSocket are not, because they live
                // in their own fields.
                OnPropertyChanged(nameof(PortNumber));
                OnPropertyChanged(nameof(Privenex4WebUri));
                OnPropertyChanged(nameof(WebSocketCmdUri));
                OnPropertyChanged(nameof(WebSocketCam0Uri));
                OnPropertyChanged(nameof(WebSocketCam1Uri));
                OnPropertyChanged(nameof(UseDatagrams));
                OnPropertyChanged(nameof(UseWebSocket));
                OnPropertyChanged(nameof(Dto));
            }
        }


        private ImageStreamingOptionsDto StreamingOptions
        {
            get => _streamingOptions;
            set
            {
                if (Equals(_streamingOptions, value))
                    return;

                _streamingOptions = value;
                // Announces each property that reads from the streaming options, mirroring the Dto
                // setter.
                OnPropertyChanged(nameof(DecimationType));
                OnPropertyChanged(nameof(JpegQuality));
                OnPropertyChanged(nameof(Fps));
                OnPropertyChanged(nameof(StreamingOptions));
            }
        }

        public IConnectionOptionsDto GetDto()
        {
            return Dto;
        }

        public void SetDto(IConnectionOptionsDto dto)
        {
            // The `as` cast gives null for a null argument or any other options type, so both
            // cases throw ArgumentException instead of storing null.
            Dto = dto as TcpServerOptionsDto ?? throw new ArgumentException("TcpServerOptionsDto expected");
        }


        public ImageStreamingOptionsDto GetStreamingOptions()
        {
            return StreamingOptions;
        }

        public void SetStreamingOptions(ImageStreamingOptionsDto streamingOptions)
        {
            StreamingOptions = streamingOptions;
        }

        public int PortNumber
        {
            get => Dto.PortNumber;
            set
            {
                if (PortNumber == value)
                    return;

                Dto.PortNumber = value;
                // The URIs embed the port, so each is announced along with PortNumber itself.
                OnPropertyChanged(nameof(Privenex4WebUri));
                OnPropertyChanged(nameof(WebSocketCmdUri));
                OnPropertyChanged(nameof(WebSocketCam0Uri));
                OnPropertyChanged(nameof(WebSocketCam1Uri));
                OnPropertyChanged(nameof(PortNumber));
            }
        }

        private bool _canUseDatagrams;
        /// <summary>
        /// This flag is kept in the view model, not the DTO, so SetDto leaves it unchanged.
        /// </summary>
        public bool CanUseDatagrams
        {
            get => _canUseDatagrams;
            set
            {
                if (_canUseDatagrams == value)
                    return;

                _canUseDatagrams = value;
                OnPropertyChanged(nameof(CanUseDatagrams));
            }
        }

        public bool UseDatagrams
        {
            get => Dto.UseDatagramForBackgroundNotifications;
            set
            {
                if (UseDatagrams == value)
                    return;

                Dto.UseDatagramForBackgroundNotifications = value;
                OnPropertyChanged(nameof(UseDatagrams));
            }
        }

        private bool _canUseWebSocket;
        public bool CanUseWebSocket
        {
            get => _canUseWebSocket;
            set
            {
                if (_canUseWebSocket == value)
                    return;

                _canUseWebSocket = value;
                OnPropertyChanged(nameof(CanUseWebSocket));
            }
        }

        public bool UseWebSocket
        {
            get => Dto.UseWebSocket;
            set
            {
                if (UseWebSocket == value)
                    return;

                Dto.UseWebSocket = value;
                OnPropertyChanged(nameof(UseWebSocket));
            }
        }

        public ImageDecimationType DecimationType
        {
            // The DTO stores the level as an int; the cast accepts any stored number, including
            // one with no named enum member.
            get => (ImageDecimationType)StreamingOptions.DecimationLevel;
            set
            {
                if (DecimationType == value)
                    return;

                // The enum is written back as its underlying int.
                StreamingOptions.DecimationLevel = (int)value;
                OnPropertyChanged(nameof(DecimationType));
            }
        }

        public int JpegQuality
        {
            get => StreamingOptions.JpegQuality;
            set
            {
                if (JpegQuality == value)
                    return;

                StreamingOptions.JpegQuality = value;
                OnPropertyChanged(nameof(JpegQuality));
            }
        }

        public int Fps
        {
            get => StreamingOptions.Fps;
            set
            {
                if (Fps == value)
                    return;

                StreamingOptions.Fps = value;
                OnPropertyChanged(nameof(Fps));
            }
        }

        public Uri Privenex4WebUri => new UriBuilder("http", _ipAddress, PortNumber).Uri;
        public Uri WebSocketCmdUri => new UriBuilder("ws", _ipAddress, PortNumber, "/cmd").Uri;
        public Uri WebSocketCam0Uri => new UriBuilder("ws", _ipAddress, PortNumber, "/cam/0").Uri;
        public Uri WebSocketCam1Uri => new UriBuilder("ws", _ipAddress, PortNumber, "/cam/1").Uri;

        /// <summary>
        /// Default instances let every getter work before SetDto or SetStreamingOptions is called.
        /// </summary>
        private TcpServerOptionsDto _dto = new TcpServerOptionsDto();
        private ImageStreamingOptionsDto _streamingOptions = new ImageStreamingOptionsDto();
    }
}
