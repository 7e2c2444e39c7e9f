/*
 * Write-only Host lets callers repoint a service's base address.
 */
namespace Daldavex.Messaging.Synchronizer.Core.Services
{
    public interface IBaseService
    {
        string Host { set; }
    }
}
