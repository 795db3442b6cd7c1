/*
 * MediatR query taking a name, unit, associated method ID and 3D flag, and expecting a
 * CustomValueScriptDocumentDto back. Only the name is null-checked, so the unit and method ID may
 * be null.
 */
using System;
using Privenex.Application.Requests.Scripts.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Queries {
    public class GetCustomValueScriptTemplate : IRequest<CustomValueScriptDocumentDto> {
        public GetCustomValueScriptTemplate(string customValueName, string unit, string associatedMethodId, bool isAssociatedMethod3D) {
            CustomValueName = customValueName ?? throw new ArgumentNullException(nameof(customValueName));
            Unit = unit;
            AssociatedMethodId = associatedMethodId;
            IsAssociatedMethod3D = isAssociatedMethod3D;
        }

        public string CustomValueName { get; }
        public string Unit { get; }
        public string AssociatedMethodId { get; }
        public bool IsAssociatedMethod3D { get; }
    }
}
