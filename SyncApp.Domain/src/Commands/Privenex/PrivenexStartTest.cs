/*
 * Sends a JSON start request carrying the transaction number and accepts only the exact code-0
 * status reply that echoes the same number.
 */
namespace SyncApp.Domain.Commands.Privenex
{
    public class PrivenexStartTest(int transactionNumber) : IPrivenexCommand
    {
        private const string Name = "privenexStartTest";

        public string Format() 
            => $"{{\"name\":\"{Name}\",\"tn\":{transactionNumber}}}";

        public bool ValidateResponse(string response) 
            => response == $"{{\"code\":0,\"message\":null,\"name\":\"status\",\"tn\":{transactionNumber}}}";
    }
}
