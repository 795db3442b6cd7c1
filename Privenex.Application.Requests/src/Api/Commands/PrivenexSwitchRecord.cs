using System;
using System.Runtime.Serialization;
using MediatR;

namespace Privenex.Application.Requests.Api.Commands
{
    [DataContract(Name = "privenexSwitchRecord")]
    public class PrivenexSwitchRecord : IRequest
    {
        /// <summary>
        /// Name of the method, in which the record is contained.
        /// </summary>
        [DataMember(Name = "methodName")]
        public string MethodName { get; set; }

        /// <summary>
        /// Name of the record to switch or null to switch to a default record.
        /// </summary>
        [DataMember(Name = "recordName")]
        public string RecordName { get; set; }

        /// <summary>
        /// Parameterless constructor for the serializer; it skips the null check.
        /// </summary>
        private PrivenexSwitchRecord() { }

        public PrivenexSwitchRecord(string methodName, string recordName)
        {
            // The method name is required, but a null record name is allowed and means the default
            // record.
            MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
            RecordName = recordName;
        }
    }
}
