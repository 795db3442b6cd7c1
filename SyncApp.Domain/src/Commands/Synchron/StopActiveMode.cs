/*
 * Command with no arguments: sends bare STP and expects the reply STP <ok>, with prefix STP.
 */
namespace SyncApp.Domain.Commands.Synchron
{
public class StopActiveMode : ISynchronCommand
    {
        private const string Name = "STP";

        public string ResponsePrefix => Name;

        public string Format() 
            => Name;

        public string SuccessResponse
            => $"{Name} <ok>";
    }
}
