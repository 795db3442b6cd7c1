/*
 * Runs the admin account flow through the mediator of a shared app fixture. It signs out, tries a
 * wrong and a right password, changes the password, then signs in with the new one. It also checks
 * the sequence of user-changed notifications published along the way.
 */
using Privenex.Application.Requests.Accounts.Commands;
using Privenex.Application.Requests.Accounts.Dtos;
using Privenex.Application.Requests.Accounts.Notifications;
using Privenex.Application.Requests.Accounts.Queries;
using Privenex.Infrastructure;
using Xunit;

namespace Privenex.Application.Tests
{
    public class AccountsTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public AccountsTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task AdminSignsOutSignsInAndChangesThePassword()
        {
            var published = new List<bool>();
            Action<UserChangedNotification> onChanged = n => published.Add(n.IsAdminLoggedIn);
            // EventNotifier is static, so the handler is removed in finally even when an assertion
            // fails.
            EventNotifier.Subscribe(onChanged);
            try
            {
                // A fresh data folder has no user settings: the admin starts signed in.
                Assert.True(await _f.Mediator.Send(new IsAdminLoggedIn()));
                await _f.Mediator.Send(new SignOut());
                Assert.False(await _f.Mediator.Send(new IsAdminLoggedIn()));

                Assert.False(await _f.Mediator.Send(new TrySignIn(new SignInCredentials("wrong"), false)));
                Assert.True(await _f.Mediator.Send(new TrySignIn(new SignInCredentials("admin"), false)));
                Assert.True(await _f.Mediator.Send(new IsAdminLoggedIn()));

                Assert.False(await _f.Mediator.Send(new ChangeAdminPassword("wrong", "secret")));
                // A change needs the current password, and after it the old one no longer signs
                // in.
                Assert.True(await _f.Mediator.Send(new ChangeAdminPassword("admin", "secret")));
                await _f.Mediator.Send(new SignOut());
                Assert.False(await _f.Mediator.Send(new TrySignIn(new SignInCredentials("admin"), false)));
                Assert.True(await _f.Mediator.Send(new TrySignIn(new SignInCredentials("secret"), false)));

                // Two sign-outs and two successful sign-ins publish. The failed sign-ins and the
                // password changes publish nothing.
                Assert.Equal(new[] { false, true, false, true }, published);
            }
            finally
            {
                EventNotifier.Unsubscribe(onChanged);
            }
        }
    }
}
