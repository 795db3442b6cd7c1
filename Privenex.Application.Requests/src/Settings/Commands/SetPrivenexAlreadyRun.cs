/*
 * MediatR command with no response value that carries a single already-run flag.
 */
using MediatR;

namespace Privenex.Application.Requests.Settings.Commands {
    public class SetPrivenexAlreadyRun : IRequest {
        public SetPrivenexAlreadyRun(bool alreadyRun) {
            AlreadyRun = alreadyRun;
        }

        public bool AlreadyRun { get; }
    }
}
