using Prism.Navigation;
using Prism.Services;

namespace MelvaDex.VelvaRex.ViewModels
{
    /// <summary>
    /// Needs no state of its own; exists so the navigation page can be resolved with a view model.
    /// </summary>
    public class CustomNavigationPageViewModel : ViewModelBase
    {
        public CustomNavigationPageViewModel(INavigationService navigationService, IPageDialogService dialogService) 
            : base(navigationService, dialogService)
        {
        }
    }
}
