namespace SyncApp.Domain.Commands.Synchron
{
    /// <summary>
    /// Command to set zero-crossing falling mode
    /// </summary>
    /// <param name="nth">Every nth edge to trigger module</param>
    public class SetZeroCrossingFallingMode(int nth) : ISynchronCommand
    {
        private const string Name = "ZCF";

        public string ResponsePrefix => Name;

        public string Format()
        {   
            // With nth = 2 the line is "ZCF 2"; a reply counts as success only when it equals "ZCF
            // <ok>" exactly.
            return $"{Name} {nth}";
        }

        public string SuccessResponse
            => $"{Name} <ok>";
    }
}
