// Stand-in for Prism.Forms' Prism.AppModel.IApplicationLifecycleAware.
namespace Prism.AppModel
{
    /// <summary>
    /// Called on the current page and its view model when the application sleeps or resumes.
    /// </summary>
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }
}
