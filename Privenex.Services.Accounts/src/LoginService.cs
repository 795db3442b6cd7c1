/*
 * Manages one admin account whose SHA-256 password hash and stay-signed-in flag are kept in a
 * settings repository. The constructor restores the login state from the stored flag. TryLogin and
 * TryChangePassword hash the input and compare it with the stored hash. When no settings or no
 * hash are stored, they compare against the hash of a built-in default password instead. Login and
 * logout save the flag, so the next instance starts in the matching state.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using Utils.Logger;

namespace Privenex.Services.Accounts
{
    public class LoginService : ILoginService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof (LoginService));

        private const string DefaultPassword = "admin";
        private readonly ISettingsRepository<UserSettings> _settingsRepository;
        /// <summary>
        /// Starts true; only a stored settings record can make the constructor change it.
        /// </summary>
        public bool IsAdminLoggedIn { get; protected set; } = true;

        public LoginService(ISettingsRepository<UserSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));

            if (_settingsRepository.Exists())
            {
                var settings = _settingsRepository.Load();
                IsAdminLoggedIn = settings.StaySignedIn;
            }
        }
        
        public bool TryLogin(string inputPassword, bool staySignedIn)
        {
            // Callers must check IsAdminLoggedIn first, since a second login throws rather than
            // returning false.
            if (IsAdminLoggedIn)
            {
                throw new InvalidOperationException("Admin is already logged in.");
            }
            
            if (!PasswordEquals(inputPassword, _settingsRepository))
            {
                return false;
            }

            // With no record yet, the password that matched is the default, so a new record stores
            // that password's hash; the flag is set again just below.
            var settings = _settingsRepository.Exists() ? _settingsRepository.Load() : CreateUserSettings(inputPassword, staySignedIn);
            settings.StaySignedIn = staySignedIn;
            _settingsRepository.Save(settings);
            IsAdminLoggedIn = true;
            return true;
        }

        public bool TryChangePassword(string oldPassword, string newPassword)
        {
            if (!PasswordEquals(oldPassword, _settingsRepository))
            {
                return false;
            }

            // A fresh record replaces the stored one, so the saved stay-signed-in flag becomes
            // false while the in-memory login state stays as it is.
            var settings = CreateUserSettings(newPassword, false);
            _settingsRepository.Save(settings);
            Log.Info("Password of admin user account has been changed.");
            return true;
        }

        private static UserSettings CreateUserSettings(string password, bool staySignedIn)
        {
            return new UserSettings(ComputeHash(Encoding.ASCII.GetBytes(password)).ToList(), staySignedIn);
        }

        public void Logout()
        {
            if (!IsAdminLoggedIn)
            {
                throw new InvalidOperationException("Admin is not logged in.");
            }

            IsAdminLoggedIn = false;
            // Saving StaySignedIn as false makes a new instance start logged out; with no record,
            // one holding the default password's hash is created.
            var settings = _settingsRepository.Exists() ? _settingsRepository.Load() : CreateUserSettings(DefaultPassword, false);
            settings.StaySignedIn = false;
            _settingsRepository.Save(settings);
        }

        private static bool PasswordEquals(string inputPassword, ISettingsRepository<UserSettings> settingsRepository)
        {
            var inputBytes = Encoding.ASCII.GetBytes(inputPassword);

            var result = false;
            var hashedInput = ComputeHash(inputBytes);
            var hashedPassword = GetPasswordHash(settingsRepository);
            // Both sides are SHA-256 output of 32 bytes unless the stored list has another length,
            // which never matches.
            if (hashedInput.Length == hashedPassword.Length)
            {
                var diff = 0;
                for (var i = 0; i < hashedInput.Length; i++)
                {
                    // Every byte pair is visited whatever the first mismatch; for example, 0x3A
                    // against 0x38 leaves bit 0x02 set, so diff stays non-zero.
                    diff |= hashedInput[i] ^ hashedPassword[i];
                }
                result = diff == 0;
            }

            return result;
        }

        private static byte[] GetPasswordHash(ISettingsRepository<UserSettings> settingsRepository)
        {
            if (settingsRepository.Exists())
            {
                var settings = settingsRepository.Load();
                if (settings.PasswordHash != null)
                {
                    // Copies the stored byte list into an array for indexed comparison.
                    return settings.PasswordHash.ToArray();
                }
            }

            return ComputeHash(Encoding.ASCII.GetBytes(DefaultPassword));
        }

        private static byte[] ComputeHash(byte[] data)
        {
            // The provider is disposed as soon as the hash is returned.
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                return sha256.ComputeHash(data);
            }
        }
    }
}
