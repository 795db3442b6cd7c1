/*
 * Command switching to a named method, optionally carrying a distance to the loading axis, a
 * specimen thickness and a specimen diameter; only the name goes through the constructor, and the
 * nullable values are set afterwards or by the serializer.
 */
using System;
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSwitchMethod")]
    public class PrivenexSwitchMethod : IRequest
    {
        [DataMember(Name = "methodName")]
        public string MethodName { get; set; }

        [DataMember(Name = "distanceToLoadingAxis")]
        public decimal? DistanceToLoadingAxis { get; set; }

        [DataMember(Name = "specimenThickness")]
        public decimal? SpecimenThickness { get; set; }

        [DataMember(Name = "specimenDiameter")]
        public decimal? SpecimenDiameter { get; set; }

        private PrivenexSwitchMethod() { }

        public PrivenexSwitchMethod(string methodName)
        {
            // A null name throws ArgumentNullException at construction.
            MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
        }

        /// <summary>
        /// Unset optional values print empty, e.g. "MethodName=m 'Distance=' 'Thickness=2'
        /// 'Diameter='".
        /// </summary>
        public override string ToString() =>
            $"{nameof(MethodName)}={MethodName} " +
            $"'Distance={DistanceToLoadingAxis}' 'Thickness={SpecimenThickness}' 'Diameter={SpecimenDiameter}'";
    }
}
