/*
 * Sets the notifications page title when Prism initializes the page; it holds no other state or
 * behaviour.
 */
using MelvaDex.VelvaRex.Resources;
using Prism.Navigation;
using Prism.Services;

namespace MelvaDex.VelvaRex.ViewModels
{
	public class NotificationsPageViewModel : ViewModelBase
	{
		public NotificationsPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
		{
		}

		public override void Initialize(INavigationParameters parameters)
		{
			Title = AppResources.NotificationsTitlePage;
			base.Initialize(parameters);
		}
	}
}
