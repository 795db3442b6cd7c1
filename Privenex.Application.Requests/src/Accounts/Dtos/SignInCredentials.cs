/*
 * Wraps the password used by a sign-in request.
 */
using System;

namespace Privenex.Application.Requests.Accounts.Dtos
{
    public class SignInCredentials
    {
        public SignInCredentials(
            string password)
        {
            // Rejects both null and empty input, so Password always holds at least one character.
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("The value cannot be null or empty.", nameof(password));
            }

            Password = password;
        }

        public string Password { get; }
    }
}
