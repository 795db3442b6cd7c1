/*
 * Counts nested requests to block API commands and reports IsBusy while at least one block is
 * active. Every BlockApiCommands must be balanced by one AllowApiCommands, either directly or by
 * disposing the object returned from BlockApiCommandsScope. All counter changes happen under one
 * lock, so blocks and allows from different threads don't lose updates.
 */
using System;
using Utils.Logger;

namespace MideNia.Common.Services
{
    internal class ApiCommandAvailabilityService : IApiCommandAvailabilityService,
        Privenex.Application.Requests.Common.Services.IUserInteractionService
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ApiCommandAvailabilityService));
        private readonly object _lock = new object();
        /// <summary>
        /// Number of blocks still open. IsBusy is true exactly while this is above zero.
        /// </summary>
        private int _blockCounter;

        /// <summary>
        /// Blocks when constructed and allows when disposed, so a using block keeps commands
        /// blocked for its duration.
        /// </summary>
        private class ApiCommandsScope : IDisposable
        {
            private readonly ApiCommandAvailabilityService _service;

            public ApiCommandsScope(ApiCommandAvailabilityService service)
            {
                _service = service;
                _service.BlockApiCommands();
            }

            public void Dispose()
            {
                _service.AllowApiCommands();
            }
        }

        public bool IsBusy { get; private set; }

        public void BlockApiCommands()
        {
            lock (_lock)
            {
                // Only the move from 0 to 1 sets IsBusy and logs. Nested blocks just raise the
                // count.
                if (_blockCounter == 0)
                {
                    IsBusy = true;
                    Log.Debug("API Commands are blocked.");
                }

                _blockCounter++;
            }
        }

        public void AllowApiCommands()
        {
            lock (_lock)
            {
                // An allow with no open block throws instead of letting the count go negative.
                if (_blockCounter == 0) throw new InvalidOperationException("API commands are already allowed.");

                _blockCounter--;
                // Only the move back to 0 clears IsBusy, so the outermost block decides when
                // commands run again.
                if (_blockCounter == 0)
                {
                    IsBusy = false;
                    Log.Debug("API Commands are allowed.");
                }
            }
        }

        public IDisposable BlockApiCommandsScope()
        {
            return new ApiCommandsScope(this);
        }
    }
}
