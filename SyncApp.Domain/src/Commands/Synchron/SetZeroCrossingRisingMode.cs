namespace SyncApp.Domain.Commands.Synchron
{
    /// <summary>
    /// Command to set zero-crossing rising mode
    /// </summary>
    /// <param name="nth">Every nth edge to trigger module</param>
    public class SetZeroCrossingRisingMode(int nth) : ISynchronCommand
    {
        private const string Name = "ZCR";

        public string ResponsePrefix => Name;

        public string Format()
        {   
            // Sends the mode name and the edge count separated by one space; with nth = 3 the line
            // is "ZCR 3". The value is sent as given, without range checks.
            return $"{Name} {nth}";
        }

        public string SuccessResponse
            => $"{Name} <ok>";
    }
}
