namespace SyncApp.Domain.Commands.Privenex
{
    public interface IPrivenexCommand
    {
        // Formats the command object into the string sent over the line to the Privenex
        string Format();

        // Compares a response from the Privenex to what is actually expected
        bool ValidateResponse(string response);
    }
}
