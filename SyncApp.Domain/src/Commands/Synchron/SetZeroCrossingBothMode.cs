namespace SyncApp.Domain.Commands.Synchron
{
    /// <summary>
    /// Command to set zero-crossing both mode
    /// </summary>
    /// <param name="nth">Every nth edge to trigger module</param>
    public class SetZeroCrossingBothMode(int nth) : ISynchronCommand
    {
        private const string Name = "ZCB";

        public string ResponsePrefix => Name;

        public string Format()
        {   
            // Same shape as the other zero-crossing modes; with nth = 4 the line is "ZCB 4".
            return $"{Name} {nth}";
        }


        public string SuccessResponse
            => $"{Name} <ok>";
    }
}
