/*
 * Command with no payload and no result, sent to have its handler clear the high-speed camera
 * storage.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class ClearHighSpeedCameraStorage : IRequest
{
}
