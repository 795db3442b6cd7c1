/*
 * Sends a JSON stop request tagged with the transaction number and checks the reply by exact
 * string comparison.
 */
namespace SyncApp.Domain.Commands.Privenex
{
    public class PrivenexStopTest(int transactionNumber) : IPrivenexCommand
    {
        private const string Name = "privenexStopTest";

        public string Format() 
            => $"{{\"name\":\"{Name}\",\"tn\":{transactionNumber}}}";

        public bool ValidateResponse(string response)
        {
            string expectedResponse = $"{{\"code\":0,\"message\":null,\"name\":\"status\",\"tn\":{transactionNumber}}}";
            // Code 170 replies for computation not running or cameras not open are accepted as
            // well, so stopping when nothing is running still validates true.
            string expectedResponseComputationNotRunning = $"{{\"code\":170,\"message\":\"Computation is not running.\",\"name\":\"status\",\"tn\":{transactionNumber}}}";
            string expectedResponseCamerasNotOpen = $"{{\"code\":170,\"message\":\"Cannot stop recording without open cameras.\",\"name\":\"status\",\"tn\":{transactionNumber}}}";

            // Any difference in spacing, key order or tn makes the check fail.
            return response == expectedResponse
                || response == expectedResponseComputationNotRunning
                || response == expectedResponseCamerasNotOpen;
        }
    }
}
