/*
 * Declares logging in by username or by booking details plus password, and refreshing a token;
 * each call returns only a bool.
 */
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface IIdentityDataService
    {
        Task<bool> LoginAsync(string username, string password);
        Task<bool> LoginAsync(
            string shortBookingRef,
            string firstName,
            string surname, string password);
        Task<bool> RefreshTokenAsync();
    }
}
