using System.Runtime.CompilerServices;

// Privenex.Domain.Persistence sets the internal members of the entities it loads: ids,
// calibrations, length units, and the values restored after deserialization.
[assembly: InternalsVisibleTo("Privenex.Domain.Persistence")]
