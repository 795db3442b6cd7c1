/*
 * MediatR query for descriptions of the cameras with the given ids, answered with a list of
 * CameraDescriptionDto.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Cameras.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries;

public class GetOpenCameraInfo : IRequest<IList<CameraDescriptionDto>>
{
    #region Constructor

    /// <summary>
    /// A null list throws ArgumentNullException; an empty list is accepted.
    /// </summary>
    public GetOpenCameraInfo(IReadOnlyList<string> ids) => CameraIds = ids ?? throw new ArgumentNullException(nameof(ids));

    #endregion Constructor

    #region Methods

    public IReadOnlyList<string> CameraIds { get; }

    #endregion Methods
}
