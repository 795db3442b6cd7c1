/*
 * Lists custom value script documents and builds a template for a requested value name, unit and
 * associated method; SetCustomValueScriptTemplate takes template code as text.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Scripts;

public interface ICustomValueScriptManager
{
    IList<CustomValueScriptDocument> GetAll();

    CustomValueScriptDocument GetCustomValueScriptTemplate(
        string requestedCustomValueName,
        string unit,
        string associatedMethodId,
        bool isAssociatedMethod3
    );

    void SetCustomValueScriptTemplate(string templateCode);
}
