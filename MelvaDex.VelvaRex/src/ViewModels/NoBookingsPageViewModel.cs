/*
 * Shows whether a logged-in user has any live bookings and offers buttons to add a booking, open
 * settings or view the bookings found. On first initialization it may register the device for
 * notifications, then asks the booking service for live bookings and toggles two mutually
 * exclusive views. Pull-to-refresh repeats the same check. The three navigation commands are
 * disabled while a refresh runs. Service calls that fail authentication refresh the token once and
 * retry.
 */
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static MelvaDex.CommonCode.Helpers.Settings;

namespace MelvaDex.VelvaRex.ViewModels
{
	public class NoBookingsPageViewModel : ViewModelBase
	{
		private const string Tag = "NoBookingsPageViewModel - ";
		private const string NoBookingsPageEventTag = "NoBookingsPage: ";
		private const string AddBookingIconButtonTapped = "NoBookingsPage: Add booking icon button tapped";
		private const string SettingsIconButtonTapped = "NoBookingsPage: Settings icon button tapped";
		private const string PullToRefeshTriggered = "NoBookingsPage: Pull to refresh triggered";
		private const string ViewBookingsButtonTapped = "NoBookingsPage: View bookings button tapped";

		private readonly IStatusDataService m_statusDataService;
		private readonly INavigationService m_navigationService;
		private readonly IPageDialogService m_dialogService;
		private readonly IIdentityDataService m_identityDataService;
		private readonly IBookingDataService m_bookingDataService;
		private readonly INotificationDataService m_notificationDataService;
		private readonly IAppDataHelper m_appDataHelper;

		/// <summary>
		/// Guards Initialize so the page is only set up once, even if Prism calls Initialize again.
		/// </summary>
		private bool HasInitialized { get; set; }

		private string m_addABookingTitle;
		public string AddABookingTitle
		{
			get => m_addABookingTitle;
			set => SetProperty(ref m_addABookingTitle, value);
		}

		private bool m_showNoLiveBookingsView;
		public bool ShowNoLiveBookingsView
		{
			get => m_showNoLiveBookingsView;
			set => SetProperty(ref m_showNoLiveBookingsView, value);
		}

		private bool m_showFoundLiveBookingsView;
		public bool ShowFoundLiveBookingsView
		{
			get => m_showFoundLiveBookingsView;
			set => SetProperty(ref m_showFoundLiveBookingsView, value);
		}

		private string m_foundBookingsMessage;
		public string FoundBookingsMessage
		{
			get => m_foundBookingsMessage;
			set => SetProperty(ref m_foundBookingsMessage, value);
		}

		private string m_viewBookingsButtonText;
		public string ViewBookingsButtonText
		{
			get => m_viewBookingsButtonText;
			set => SetProperty(ref m_viewBookingsButtonText, value);
		}

		private bool m_isRefreshing;
		public bool IsRefreshing
		{
			get => m_isRefreshing;
			set => SetProperty(ref m_isRefreshing, value);
		}

		public NoBookingsPageViewModel(
			IStatusDataService statusDataService,
			INavigationService navigationService,
			IPageDialogService dialogService,
			IIdentityDataService identityDataService,
			IBookingDataService bookingDataService,
			INotificationDataService notificationDataService,
			IAppDataHelper appDataHelper) : base(navigationService, dialogService)
		{
			m_statusDataService = statusDataService;
			m_navigationService = navigationService;
			m_dialogService = dialogService;
			m_identityDataService = identityDataService;
			m_bookingDataService = bookingDataService;
			m_notificationDataService = notificationDataService;
			m_appDataHelper = appDataHelper;
		}

		public override async void Initialize(INavigationParameters parameters)
		{
			// Set before the HasInitialized check so that every Initialize call marks the page as
			// current, not just the first.
			IsOnNoBookingsPage = true;

			if (HasInitialized)
			{
				return;
			}

			HasInitialized = true;

			Title = AppResources.NoBookingsTitlePage;
			// The line break passed in lets the resource string split the title over two lines.
			AddABookingTitle = string.Format(AppResources.AddABookingMenuTitleLabel, System.Environment.NewLine);

			//If a user has logged in from InitialLoginRegisterPage, register their device
			if (parameters.ContainsKey("registerDevice"))
			{
				// bool.Parse accepts only "True" or "False" (any case); any other text throws, and
				// a value that is not a string fails the cast.
				var doWeRegister = bool.Parse(
					(string)parameters["registerDevice"]);
				await RegisterDevice(doWeRegister);
			}

			// RegisterDevice clears IsBusy when it finishes, so it is set again here to cover the
			// bookings check.
			IsBusy = true;
			//See if they have any live flights and update the UI accordingly
			await CheckForUpdatesAsync();

			IsBusy = false;

			base.Initialize(parameters);
		}

		public override void OnNavigatedFrom(INavigationParameters parameters)
		{
			IsOnNoBookingsPage = false;
			base.OnNavigatedFrom(parameters);
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			IsOnNoBookingsPage = true;
			base.OnNavigatedTo(parameters);
		}

		private DelegateCommand m_addBookingCommand;
		/// <summary>
		/// ObservesProperty re-evaluates CanExecute whenever IsRefreshing changes, so the button is
		/// disabled during a refresh.
		/// </summary>
		public DelegateCommand AddBookingCommand =>
			m_addBookingCommand ?? (m_addBookingCommand = new DelegateCommand(ExecuteAddBookingCommand, CanExecuteAddBookingCommand).ObservesProperty(() => IsRefreshing));

		private bool CanExecuteAddBookingCommand() => !IsRefreshing;

		private async void ExecuteAddBookingCommand()
		{
			Analytics.TrackEvent(AddBookingIconButtonTapped, new Dictionary<string, string>()
			{
				{ "LoginId", LoginId.ToString() }
			});

			await m_navigationService.NavigateAsync("AddBookingPage?isFromNoBookingsPage=true");
		}

		private DelegateCommand m_viewSettingsCommand;
		public DelegateCommand ViewSettingsCommand =>
			m_viewSettingsCommand ?? (m_viewSettingsCommand = new DelegateCommand(ExecuteViewSettingsCommand, CanExecuteViewSettingsCommand).ObservesProperty(() => IsRefreshing));

		private bool CanExecuteViewSettingsCommand() => !IsRefreshing;

		private async void ExecuteViewSettingsCommand()
		{
			Analytics.TrackEvent(SettingsIconButtonTapped, new Dictionary<string, string>()
			{
				{ "LoginId", LoginId.ToString() }
			});

			await m_navigationService.NavigateAsync("SettingsPage?isFromNoBookingsPage=true");
		}

		private DelegateCommand m_viewBookingsCommand;
		public DelegateCommand ViewBookingsCommand =>
			m_viewBookingsCommand ?? (m_viewBookingsCommand = new DelegateCommand(ExecuteViewBookingsCommand, CanExecuteViewBookingsCommand).ObservesProperty(() => IsRefreshing));

		private bool CanExecuteViewBookingsCommand() => !IsRefreshing;

		private async void ExecuteViewBookingsCommand()
		{
			Analytics.TrackEvent(ViewBookingsButtonTapped, new Dictionary<string, string>()
			{
				{ "LoginId", LoginId.ToString() }
			});

			// The leading "../" replaces this page in the navigation stack instead of pushing on
			// top of it. checkForUpdates=false, since the bookings were just loaded here.
			await m_navigationService.NavigateAsync("../MyBookingsHomePage?checkForUpdates=false");
		}

		private DelegateCommand m_refreshCommand;
		public DelegateCommand RefreshCommand =>
			m_refreshCommand ?? (m_refreshCommand = new DelegateCommand(ExecuteRefreshCommand, CanExecuteRefreshCommand));

		/// <summary>
		/// Always enabled, so a pull gesture is never rejected; the busy case is handled inside the
		/// handler instead.
		/// </summary>
		private bool CanExecuteRefreshCommand() => true;

		private async void ExecuteRefreshCommand()
		{
			Analytics.TrackEvent(PullToRefeshTriggered, new Dictionary<string, string>()
			{
				{ "LoginId", LoginId.ToString() }
			});

			// While Initialize is still loading, the spinner is shown briefly and then cleared, so
			// the pull gesture visibly ends without starting a second overlapping check.
			if (IsBusy)
			{
				IsRefreshing = true;

				await Task.Delay(50);

				IsRefreshing = false;

				return;
			}

			IsRefreshing = true;
			await CheckForUpdatesAsync();
			IsRefreshing = false;

		}

		/// <summary>
		/// Registers this install with the notification service only when there is internet access,
		/// the database is reachable, the caller asked for it, the user is logged in and both
		/// OperatingSystem and DeviceType are non-blank. Otherwise it does nothing except toggle
		/// IsBusy.
		/// </summary>
		private async Task RegisterDevice(bool shallWeRegister)
		{
			IsBusy = true;

			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				var isReachable = await m_statusDataService.IsDatabaseReachableAsync();

				if (isReachable)
				{
					//If the user has just logged in
					if (shallWeRegister && IsLoggedIn && !string.IsNullOrWhiteSpace(OperatingSystem) && !string.IsNullOrWhiteSpace(DeviceType))
					{
						// The App Center install id identifies this device to the API; if it is
						// null, registration is skipped.
						var installIdNullable = await AppCenter.GetInstallIdAsync();

						if (installIdNullable != null)
						{
							var installIdString = installIdNullable.ToString();
							var appVersion = m_appDataHelper.GetApplicationVersionName();

							//Then send the device token to the API so it can be registered
							var isDeviceRegistered = false;

							try
							{
								isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, OperatingSystem,
									appVersion, DeviceType);
							}
							catch (ServiceAuthenticationException authException)
							{
								var autException = authException;

								// On an authentication failure the token is refreshed once and the
								// call retried once. A second failure is not caught here.
								var result = await m_identityDataService.RefreshTokenAsync();
								if (result)
								{
									//Now retry it
									isDeviceRegistered = await m_notificationDataService.RegisterDevice(installIdString, OperatingSystem,
										appVersion, DeviceType);
								}
							}
						}
					}
				}
			}

			IsBusy = false;
		}

		/// <summary>
		/// Every path that does not find at least one live booking ends at the bottom and shows the
		/// no-bookings view. This covers being offline, an unreachable database, a logged-out user,
		/// a null result and an empty list.
		/// </summary>
		private async Task CheckForUpdatesAsync()
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				var isReachable = await m_statusDataService.IsDatabaseReachableAsync();

				if (isReachable && IsLoggedIn)
				{
					var bookings = await RefreshLiveBookingsAsync();

					// if we have any live bookings, update the UI
					if (bookings != null && bookings.Count > 0)
					{
						ShowFoundLiveBookingsView = true;
						ShowNoLiveBookingsView = false;

						// For example, 3 bookings gives FoundMoreThanOneBookingLabel formatted
						// with 3 and the plural button text; exactly 1 uses the singular strings.
						if (bookings.Count == 1)
						{
							FoundBookingsMessage = AppResources.FoundOneBookingLabel;
							ViewBookingsButtonText = AppResources.ViewBookingTextBtn;
						}
						else
						{
							FoundBookingsMessage = string.Format(AppResources.FoundMoreThanOneBookingLabel, bookings.Count);
							ViewBookingsButtonText = AppResources.ViewBookingsTextBtn;
						}

						// Returns early so that the fall-through at the end does not switch back
						// to the no-bookings view.
						return;
					}

					//Otherwise they're not logged in (because the call to get their bookings fails without an access token)
					if (bookings == null && !IsLoggedIn)
					{
						await m_navigationService.NavigateAsync("../InitialLoginRegisterPage");
					}
				}
			}

			ShowNoLiveBookingsView = true;
			ShowFoundLiveBookingsView = false;
		}

		/// <summary>
		/// Returns null when the token refresh after an authentication failure does not succeed;
		/// CheckForUpdatesAsync treats null like an empty list.
		/// </summary>
		private async Task<IList<CommonCode.Models.Booking>> RefreshLiveBookingsAsync()
		{
			//Get all bookings which are live
			IList<CommonCode.Models.Booking> bookings = null;

			try
			{
				bookings = await m_bookingDataService.GetBookingsAsync(true, true);
			}
			catch (ServiceAuthenticationException authException)
			{
				var autException = authException;

				var result = await m_identityDataService.RefreshTokenAsync();
				if (result)
				{
					//Now retry the original request
					bookings = await m_bookingDataService.GetBookingsAsync(true, true);
				}
			}

			return bookings;
		}
	}
}
