using System.Runtime.Serialization;
using Privenex.Application.Requests.Api.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Api.Queries
{
    /// <summary>
    /// Asks for the version of the remote-control API.
    /// </summary>
    [DataContract(Name = "privenexGetApiVersion")]
    public class PrivenexGetApiVersion : IRequest<PrivenexApiVersion>
    {
    }

    /// <summary>
    /// Asks whether a method is open and whether a measurement is running.
    /// </summary>
    [DataContract(Name = "privenexGetStatus")]
    public class PrivenexGetStatus : IRequest<PrivenexStatus>
    {
    }

    /// <summary>
    /// Asks for the output channel values of the running measurement; the last known (last
    /// computed) ones when LastKnown is set, else the current ones.
    /// </summary>
    [DataContract(Name = "privenexGetValues")]
    public class PrivenexGetValues : IRequest<PrivenexComputedValues>
    {
        [DataMember(Name = "lastKnown")]
        public bool LastKnown { get; set; }

        public override string ToString() => $"{nameof(LastKnown)}={LastKnown}";
    }

    /// <summary>
    /// Asks for the names of the realtime or offline methods.
    /// </summary>
    [DataContract(Name = "privenexListMethods")]
    public class PrivenexListMethods : IRequest<PrivenexMethodList>
    {
        [DataMember(Name = "listType")]
        public MethodListType ListType { get; set; }

        public override string ToString() => $"{nameof(ListType)}={ListType}";
    }

    /// <summary>
    /// Asks for the record names of an offline method.
    /// </summary>
    [DataContract(Name = "privenexListRecords")]
    public class PrivenexListRecords : IRequest<PrivenexRecordList>
    {
        [DataMember(Name = "methodName")]
        public string MethodName { get; set; }

        public override string ToString() => $"{nameof(MethodName)}={MethodName}";
    }

    /// <summary>
    /// Asks for the id, units and probes of the open method.
    /// </summary>
    [DataContract(Name = "privenexGetMethodInfo")]
    public class PrivenexGetMethodInfo : IRequest<PrivenexMethodInfo>
    {
    }

    /// <summary>
    /// Asks for the position of the single line probe of the open method.
    /// </summary>
    [DataContract(Name = "privenexGetLineProbePosition")]
    public class PrivenexGetLineProbePosition : IRequest<PrivenexLineProbePosition>
    {
    }

    /// <summary>
    /// Detects the markers of the open method's line-detectable probes and moves those probes.
    /// </summary>
    [DataContract(Name = "privenexDetectMarkers")]
    public class PrivenexDetectMarkers : IRequest<PrivenexDetectMarkersResult>
    {
    }
}
