/*
 * A separate request type with no members of its own; it passes the method name, initial record
 * name and 3D flag straight to the base post-process open command.
 */
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Commands;
using MediatR;

namespace Privenex.Application.Measurement.Commands
{
    public class OpenMethodForPostProcessRemotely : OpenMethodForPostProcessCommand
    {
        public OpenMethodForPostProcessRemotely(string methodName, string initialRecordName, bool is3D) : base(methodName, initialRecordName, is3D)
        {
        }
    }
}
