/*
 * Requests the API version; any reply starting with {"majorVersion": passes, without the version
 * number or the rest being checked.
 */
namespace SyncApp.Domain.Commands.Privenex
{
    public class QueryApiVersion : IPrivenexCommand
    {
        private const string Name = "privenexGetApiVersion";

        public string Format() 
            => "{\"name\":\"privenexGetApiVersion\"}";

        public bool ValidateResponse(string response)
            => response.StartsWith("{\"majorVersion\":");
    }

}
