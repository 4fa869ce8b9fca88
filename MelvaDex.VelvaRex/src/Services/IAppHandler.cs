/*
 * Declares a check of whether the device can open a given URL.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.Services
{
    public interface IAppHandler
    {
        Task<bool> CanLaunchAppAsync(string url);
    }
}
