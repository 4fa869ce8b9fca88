/*
 * Declares how the app reports its package name, version and version name.
 */
namespace MelvaDex.VelvaRex.Services
{
    public interface IAppDataHelper
    {
        string GetApplicationPackageName();
        string GetApplicationVersion();
        string GetApplicationVersionName();
    }
}
