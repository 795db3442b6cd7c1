/*
 * Declares creation of image batch collectors, taking no arguments.
 */
namespace Privenex.Application.Requests.Cameras.Services
{
    public interface IImageBatchCollectorFactory
    {
        IImageBatchCollector Create();
    }
}
