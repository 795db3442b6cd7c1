/*
 * Edits TCP client connection settings for a WPF view. The host name, port number and datagram
 * flag are read and written straight through a TcpClientOptionsDto that SetDto replaces and GetDto
 * returns. CanUseDatagrams is view-only state kept outside the DTO.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Devices.Dtos;

namespace MideNia.Settings.ViewModels.DeviceConfigurations
{
    public class TcpClientSettingsViewModel : IConnectionOptionsViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Swapping the DTO changes all three bound values at once, so each is notified. The Equals
        /// check skips the notifications when the same instance is assigned again.
        /// </summary>
        private TcpClientOptionsDto Dto
        {
            get
            {
                return _dto;
            }
            set
            {
                if (Equals(_dto, value))
                {
                    return;
                }

                _dto = value;
                OnPropertyChanged(nameof(PortNumber));
                OnPropertyChanged(nameof(HostName));
                OnPropertyChanged(nameof(UseDatagrams));

                OnPropertyChanged(nameof(Dto));
            }
        }

        /// <summary>
        /// Writes the current DTO in place; this setter does not check the port number's range.
        /// </summary>
        public int PortNumber
        {
            get
            {
                return Dto.PortNumber;
            }
            set
            {
                if (PortNumber == value)
                {
                    return;
                }

                Dto.PortNumber = value;
                OnPropertyChanged(nameof(PortNumber));
            }
        }

        public string HostName
        {
            get
            {
                return Dto.HostName;
            }
            set
            {
                if (string.Equals(HostName, value, StringComparison.Ordinal))
                {
                    return;
                }

                Dto.HostName = value;
                OnPropertyChanged(nameof(HostName));
            }
        }

        public bool CanUseDatagrams
        {
            get
            {
                return _canUseDatagrams;
            }
            set
            {
                if (_canUseDatagrams == value)
                {
                    return;
                }

                _canUseDatagrams = value;
                OnPropertyChanged(nameof(CanUseDatagrams));
            }
        }

        /// <summary>
        /// Bound to the DTO's UseDatagramForBackgroundNotifications field under a shorter name.
        /// </summary>
        public bool UseDatagrams
        {
            get
            {
                return Dto.UseDatagramForBackgroundNotifications;
            }
            set
            {
                if (UseDatagrams == value)
                {
                    return;
                }

                Dto.UseDatagramForBackgroundNotifications = value;
                OnPropertyChanged(nameof(UseDatagrams));
            }
        }

        /// <summary>
        /// Returns the live instance, so later edits in the view still reach it.
        /// </summary>
        public IConnectionOptionsDto GetDto()
        {
            return Dto;
        }

        /// <summary>
        /// Null or any other options type throws ArgumentException and leaves the current DTO
        /// untouched.
        /// </summary>
        public void SetDto(IConnectionOptionsDto dto)
        {
            Dto = dto as TcpClientOptionsDto ?? throw new ArgumentException($"{nameof(TcpClientOptionsDto)} expected");
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A default DTO lets the bindings read values before SetDto is called.
        /// </summary>
        private TcpClientOptionsDto _dto = new TcpClientOptionsDto();
        private bool _canUseDatagrams = true;
    }
}
