/*
 * Checks how the decorators wrap the handler for an API request: the queue decorator is outermost
 * and an API guard sits inside it. The guard refuses API requests while the fixture's dialog flag
 * is set, and other requests still pass.
 */
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Application.Requests.Settings.Queries;
using MediatR;
using Utility.Messaging.Common;
using Utility.QueueableRequest;
using Xunit;

namespace Privenex.Application.Tests
{
    public class PipelineTests : IClassFixture<AppFixture>
    {
        private readonly AppFixture _f;

        public PipelineTests(AppFixture fixture) => _f = fixture;

        [Fact]
        public async Task ApiRequestPassesQueueAndApiDecoratorsAndIsRefusedWhileADialogIsOpen()
        {
            // The queue decorator is outermost, the API guard inside it, as the registry orders them.
            Assert.IsType<QueueableQueryHandler<PrivenexGetApiVersion, PrivenexApiVersion>>(
                _f.Container.GetInstance<IRequestHandler<PrivenexGetApiVersion, PrivenexApiVersion>>());
            var version = await _f.Mediator.Send(new PrivenexGetApiVersion());
            // The API version is expected to be 1.4.
            Assert.Equal((1, 4), (version.MajorVersion, version.MinorVersion));

            // The dialog flag lives on the shared fixture, so it is reset in finally to keep other
            // tests from seeing it set.
            _f.Dialogs.IsDialogOpen = true;
            try
            {
                await Assert.ThrowsAsync<UserInteractionRequiredException>(() => _f.Mediator.Send(new PrivenexGetApiVersion()));
                // Only API handlers get the guard.
                Assert.NotNull(await _f.Mediator.Send(new GetGeneralSettings()));
            }
            finally
            {
                _f.Dialogs.IsDialogOpen = false;
            }
        }
    }
}
