/*
 * Parameterless MediatR query whose response is a list of custom value script documents.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Scripts.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Queries {
    public class GetAllCustomValueScripts : IRequest<IList<CustomValueScriptDocumentDto>>{
    }
}
