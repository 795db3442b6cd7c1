/*
 * Query taking a file path and returning the conflicts as an array of strings.
 */
using MediatR;


namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetImportMethodConflicts : IRequest<string[]>
    {
        public GetImportMethodConflicts(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
