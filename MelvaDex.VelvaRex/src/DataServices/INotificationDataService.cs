/*
 * Declares registering a device install with its OS, app version and device type, and
 * unregistering it by install id.
 */
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface INotificationDataService
    {
        Task<bool> RegisterDevice(
            string installId, 
            string os, 
            string appVersion, 
            string deviceType);

        Task<bool> UnregisterDevice(string installId);
    }
}
