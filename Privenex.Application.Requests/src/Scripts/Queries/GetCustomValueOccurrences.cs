/*
 * MediatR query whose response is a CustomValueOccurrencesDto. The name is required, and a null
 * one throws ArgumentNullException at construction.
 */
using System;
using Privenex.Application.Requests.Scripts.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Queries {
    public class GetCustomValueOccurrences : IRequest<CustomValueOccurrencesDto> {
        public GetCustomValueOccurrences(string customValueName) {
            CustomValueName = customValueName ?? throw new ArgumentNullException(nameof(customValueName));
        }

        public string CustomValueName { get; }
    }
}
