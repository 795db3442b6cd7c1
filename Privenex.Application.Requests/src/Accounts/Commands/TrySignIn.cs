/*
 * MediatR request for a sign-in attempt, answered with a bool, pairing the credentials with a flag
 * for staying signed in.
 */
using System;
using MediatR;
using Privenex.Application.Requests.Accounts.Dtos;

namespace Privenex.Application.Requests.Accounts.Commands
{
    public class TrySignIn : IRequest<bool>
    {
        public bool StaySignedIn { get; }

        public TrySignIn(
            SignInCredentials credentials,
            bool staySignedIn)
        {
            // Null credentials throw at construction, so handlers can read Credentials without a
            // null check.
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
            StaySignedIn = staySignedIn;
        }

        public SignInCredentials Credentials { get; }
    }
}
