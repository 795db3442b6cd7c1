/*
 * Request to load a project, sent as the name LOAD followed by the project path, with at most one
 * parameter. The public constructor rejects a null path, and the private one fills in a
 * placeholder path.
 */
using System;
using JetBrains.Annotations;
using MediatR;

namespace Utility.Messaging.Protocols.MercuryRt
{
    public class MercuryRtLoadProject : IRequest, IMercuryRtNamedMessage
    {
        internal const string MessageName = "LOAD";

        private const int MaxParamCount = 1;

        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;

        public string ProjectPath { get; }

        public MercuryRtLoadProject([NotNull] string projectPath)
        {
            ProjectPath = projectPath ?? throw new ArgumentNullException(nameof(projectPath));
        }

        private MercuryRtLoadProject()
        {
            ProjectPath = "dummy";
        }

        [Pure]
        internal string ToSerializedString()
        {
            // Example: a path of proj.prj serializes to "LOAD proj.prj". The path is written as
            // is, including any spaces.
            return $"{MessageName} {ProjectPath}";
        }
    }
}
