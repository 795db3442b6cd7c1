/*
 * Holds the user's password hash as a byte list and a stay-signed-in flag. The stored data has two
 * hash members, the legacy PasswordHash and the current PasswordHash_v2.
 */
namespace Privenex.Domain.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Common;

    [DataContract(Name = "UserSettings", Namespace = "")]
    public class UserSettings : ISerializableEntity
    {
        /// <summary>
        /// Read from stored data under the name PasswordHash. The current hash uses
        /// PasswordHash_v2, so both names can appear in one stored document.
        /// </summary>
        [DataMember(Name = "PasswordHash", IsRequired = false)]
        private readonly List<byte> _passwordHashLegacy;

        public UserSettings()
            : this(new List<byte>(), staySignedIn: false)
        {
        }

        public UserSettings(List<byte> passwordHash, bool staySignedIn)
        {
            // Constructors reject a null hash, and the default one supplies an empty list.
            // Deserialization skips constructors, so PasswordHash stays null when PasswordHash_v2
            // is absent.
            this.PasswordHash = passwordHash ?? throw new ArgumentNullException(nameof(passwordHash));
            this.StaySignedIn = staySignedIn;
        }

        public string Id => "Users";

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "PasswordHash_v2", IsRequired = false)]
        public List<byte> PasswordHash { get; private set; }

        [DataMember(Name = nameof(StaySignedIn), IsRequired = false)]
        public bool StaySignedIn { get; set; }
    }
}
