/*
 * Realtime method store that also resolves a method's data folder by name.
 */
using Privenex.Domain.Methods;

namespace Privenex.Domain.Repositories;

public interface IRealtimeMethodRepository : IRepository<RealtimeMethod>
{
    string GetMethodDataFolder(string methodName);
}
