/*
 * Wrapper for list responses: a Count beside the Data payload.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Models
{
    public class ResponseModel<T>
    {
        public int Count { get; set; }

        public T Data { get; set; }
    }
}
