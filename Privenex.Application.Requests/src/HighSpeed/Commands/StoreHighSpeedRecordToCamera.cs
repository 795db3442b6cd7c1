/*
 * Command with no payload and no result that asks its handler to store the high-speed record to
 * the camera.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class StoreHighSpeedRecordToCamera : IRequest
{
}
