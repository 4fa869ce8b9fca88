/*
 * Declares two reachability checks, one for the system and one for the database.
 */
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface IStatusDataService
    {
        Task<bool> IsSystemReachableAsync();
        Task<bool> IsDatabaseReachableAsync(bool maskErrors = false);
    }
}
