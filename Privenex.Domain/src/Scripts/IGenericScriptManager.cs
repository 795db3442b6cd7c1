/*
 * Supplies generic script documents: all of them, or the probe detection script.
 */
using System.Collections.Generic;

namespace Privenex.Domain.Scripts;

public interface IGenericScriptManager
{
    IList<GenericScriptDocument> GetAll();

    GenericScriptDocument GetProbeDetectionScript();
}
