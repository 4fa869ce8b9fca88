/*
 * Sets up the Prism application: it registers data services, services, pages and dialogs in the
 * container, and then at initialization it wires up notification events, starts App Center
 * analytics and crash reporting, prepares the Akavache cache and picks a start page from the saved
 * login and booking flags. The lifecycle hooks keep the static IsInForeground flag current. On
 * resume and sleep they publish AppResumeEvent or AppSleepEvent with the title of the page on top.
 * Sleep also flushes the user-account cache first. Prism calls RegisterTypes before OnInitialized,
 * so every page named in the start-up navigation is registered by then.
 */
namespace MelvaDex.VelvaRex
{
	using FFImageLoading.Svg.Forms;
	using MelvaDex.CommonCode.Events;
	using MelvaDex.CommonCode.Helpers;
	using MelvaDex.CommonCode.Services;
	using MelvaDex.VelvaRex.DataServices;
	using MelvaDex.VelvaRex.Dialogs;
	using MelvaDex.VelvaRex.Resources;
	using MelvaDex.VelvaRex.Services;
	using MelvaDex.VelvaRex.ViewModels;
	using MelvaDex.VelvaRex.Views;
	using MelvaDex.VelvaRex.Views.MyBookingDetails;
	using MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary;
	using Microsoft.AppCenter;
	using Microsoft.AppCenter.Analytics;
	using Microsoft.AppCenter.Crashes;
	using Plugin.LocalNotification;
	using Prism;
	using Prism.Events;
	using Prism.Ioc;
	using Prism.Navigation;
	using Prism.Services;
	using Prism.Unity;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Reactive.Linq;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.PlatformConfiguration;
	using App_iOS = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Application;
	using ApplicationOnMainThread = Xamarin.Forms.Device;

	public partial class App : PrismApplication
	{
		#region Constants

		private const string Tag = "App - ";

		#endregion

		#region Constructors

		/// <summary>
		/// Hands the optional platform initializer to the Prism base class, which uses it while
		/// building the container.
		/// </summary>
		public App(IPlatformInitializer initializer = null)
			: base(initializer)
		{
			var imageConverter = new SvgImageSourceConverter();
		}

		/// <summary>
		/// Same as passing a null initializer, for hosts that have no platform-specific
		/// registrations.
		/// </summary>
		public App()
			: this(null)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Static, so code without an App instance can read it. It is set true in OnStart and
		/// OnResume and false in OnSleep.
		/// </summary>
		public static bool IsInForeground
		{
			get;
			set;
		}

		#endregion

		#region Methods

		/// <summary>
		/// This is async void, so Prism does not wait for the navigation awaited below. Start-up
		/// continues after the first await while the start page is still loading.
		/// </summary>
		protected override async void OnInitialized()
		{
			this.InitializeComponent();

			// Named font sizes on iOS stay at their fixed values instead of following the user's
			// accessibility text-size setting.
			App_iOS.SetEnableAccessibilityScalingForNamedFontSizes(Current.On<iOS>(), false);

			var eventAggregator = base.Container.Resolve<IEventAggregator>();
			// Both handlers switch to the main thread before showing UI, so these events can be
			// published from any thread.
			eventAggregator.GetEvent<ForegroundPushNotificationEvent>().Subscribe(this.OnForegroundPushNotificationEvent);
			eventAggregator.GetEvent<LocalNotificationEvent>().Subscribe(this.OnLocalNotificationEvent);

			AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;

			// Analytics and Crashes start together. Doubled braces in the interpolated string come
			// out as single literal braces, and the string holds one entry per platform.
			AppCenter.Start($"android={{android-app-secret}};ios={{ios-app-secret}}", typeof(Analytics), typeof(Crashes));

			// Akavache
			Akavache.BlobCache.ApplicationName = "MelvaDex.VelvaRex";
			// ApplicationName must be set before EnsureInitialized so the caches are created under
			// that name. OnSleep later flushes the UserAccount cache made here.
			Akavache.BlobCache.EnsureInitialized();

			DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;

			// Stored in Settings so other code can read the screen density without querying the
			// device again.
			Settings.CurrentScreenDensity = displayInfo.Density;

			INavigationResult navigationResult;

			// Example routes: logged in and verified with fingerprint enabled goes to
			// FingerprintAuthPage. Logged in and verified without fingerprint goes to
			// MyBookingsHomePage with registerDevice=true, whether or not bookings exist. Not
			// logged in but with manually added bookings goes to MyBookingsHomePage without
			// registerDevice. Anything else goes to LaunchPage. Every route puts the page inside a
			// NavigationPage, which OnResume and OnSleep expect MainPage to be.
			if (Settings.IsLoggedIn && Settings.IsVerified)
			{
				if (Settings.IsFingerprintAuthEnabled)
				{
					// This has to go first no matter what if the user is logged in, verified
					// and Biometric authentication is enabled
					navigationResult = await this.NavigationService.NavigateAsync($"NavigationPage/FingerprintAuthPage");
				}
				else if (Settings.HasAccountBookings || Settings.HasManuallyAddedBookings)
				{
					// This has to go next no matter what if the user is logged in, verified
					// and Biometric authentication is NOT enabled
					navigationResult = await this.NavigationService.NavigateAsync($"NavigationPage/MyBookingsHomePage?checkForBookingDetails=false&registerDevice=true");
				}
				else
				{
					navigationResult = await this.NavigationService.NavigateAsync($"NavigationPage/MyBookingsHomePage?checkForBookingDetails=false&registerDevice=true");
				}
			}
			else if (Settings.HasManuallyAddedBookings)
			{
				navigationResult = await this.NavigationService.NavigateAsync($"NavigationPage/MyBookingsHomePage?checkForBookingDetails=false");
			}
			else
			{
				navigationResult = await this.NavigationService.NavigateAsync("NavigationPage/LaunchPage");
			}

			// A failed start-up navigation is only written to the console and followed by a
			// debugger break. No fallback page is chosen.
			if (!navigationResult.Success)
			{
				Console.WriteLine(navigationResult.Exception);
				Debugger.Break();
			}
		}

		/// <summary>
		/// Registers the app's data services and services (one instance each), its pages and its
		/// dialogs; IAppDataHelper and IKeyboardHelper come from the platform initializer.
		/// </summary>
		protected override void RegisterTypes(IContainerRegistry containerRegistry)
		{
			// Data services
			containerRegistry.RegisterSingleton<IStatusDataService, StatusDataService>();
			containerRegistry.RegisterSingleton<IIdentityDataService, IdentityDataService>();
			containerRegistry.RegisterSingleton<IAccountDataService, AccountDataService>();
			containerRegistry.RegisterSingleton<IBookingDataService, BookingDataService>();
			containerRegistry.RegisterSingleton<INotificationDataService, NotificationDataService>();
			containerRegistry.RegisterSingleton<ICorrespondenceDataService, CorrespondenceDataService>();
			containerRegistry.RegisterSingleton<IMarketingDataService, MarketingDataService>();
			containerRegistry.RegisterSingleton<IWeatherDataService, WeatherDataService>();
			containerRegistry.RegisterSingleton<INotesAndRemindersDataService, NotesAndRemindersDataService>();

			// Services
			containerRegistry.RegisterSingleton<IItineraryProductsExtractorService, ItineraryProductsExtractorService>();
			containerRegistry.RegisterSingleton<ILocalNotificationService, LocalNotificationService>();
			containerRegistry.RegisterSingleton<ILocalTimeService, LocalTimeService>();

			// Pages
			containerRegistry.RegisterForNavigation<NavigationPage>();
			containerRegistry.RegisterForNavigation<LaunchPage>();
			containerRegistry.RegisterForNavigation<MyBookingsHomePage>();
			containerRegistry.RegisterForNavigation<CustomNavigationPage>();
			containerRegistry.RegisterForNavigation<InitialLoginRegisterPage>();
			containerRegistry.RegisterForNavigation<LoginPage>();
			containerRegistry.RegisterForNavigation<RegisterPage>();
			containerRegistry.RegisterForNavigation<VerifyAccountPage>();
			containerRegistry.RegisterForNavigation<ForgotPasswordPage>();
			containerRegistry.RegisterForNavigation<ResetPasswordPage>();
			containerRegistry.RegisterForNavigation<UsernameReminderPage>();
			containerRegistry.RegisterForNavigation<NoBookingsPage>();
			containerRegistry.RegisterForNavigation<MyFullItineraryDetailsPage, MyFullItineraryDetailsPageViewModel>();
			containerRegistry.RegisterForNavigation<FlightCheckInPage>();
			containerRegistry.RegisterForNavigation<HotelDetailsPage>();
			containerRegistry.RegisterForNavigation<ItineraryNotesPage>();
			containerRegistry.RegisterForNavigation<CarHireDetailsPage>();
			containerRegistry.RegisterForNavigation<FullTourItineraryPage>();
			containerRegistry.RegisterForNavigation<TourDetailsPage>();
			containerRegistry.RegisterForNavigation<MyWeatherForecastPage>();
			containerRegistry.RegisterForNavigation<CurrencyRatesPage>();
			containerRegistry.RegisterForNavigation<MyNotesPage>();
			containerRegistry.RegisterForNavigation<ThingsToDoPage>();
			containerRegistry.RegisterForNavigation<ShareBookingPage>();
			containerRegistry.RegisterForNavigation<TravelAdvicePage>();
			containerRegistry.RegisterForNavigation<PriceSummaryPage>();
			containerRegistry.RegisterForNavigation<HotelVoucherPage>();
			containerRegistry.RegisterForNavigation<TourVoucherPage>();
			containerRegistry.RegisterForNavigation<CarHireVoucherPage>();
			containerRegistry.RegisterForNavigation<ExcursionVoucherPage>();
			containerRegistry.RegisterForNavigation<TransferVoucherPage>();
			containerRegistry.RegisterForNavigation<GreenFeeVoucherPage, GreenFeeVoucherPageViewModel>();
			containerRegistry.RegisterForNavigation<EmailVouchersPage>();
			containerRegistry.RegisterForNavigation<AddBookingPage>();
			containerRegistry.RegisterForNavigation<DiallerContactPage>();
			containerRegistry.RegisterForNavigation<HelpPage>();
			containerRegistry.RegisterForNavigation<SettingsPage>();
			containerRegistry.RegisterForNavigation<MyAccountPage>();
			containerRegistry.RegisterForNavigation<NotificationsPage>();
			containerRegistry.RegisterForNavigation<FingerprintAuthPage>();
			containerRegistry.RegisterForNavigation<FaqsPage>();
			containerRegistry.RegisterForNavigation<ChangeUsernamePage>();
			containerRegistry.RegisterForNavigation<ChangePasswordPage>();
			containerRegistry.RegisterForNavigation<LinkedAccountsPage>();

			// Dialogs
			containerRegistry.RegisterDialog<GetUserDetailsDialog>();
			containerRegistry.RegisterDialog<InvalidCredentialsDialog>();
			containerRegistry.RegisterDialog<VerifyAccountDialog>();
			containerRegistry.RegisterDialog<DeleteAccountDialog>();
		}

		protected override void OnStart()
		{
			// The flag is raised before base.OnStart runs.
			IsInForeground = true;

			base.OnStart();
		}

		protected override void ConfigureViewModelLocator()
		{
			base.ConfigureViewModelLocator();
		}

		protected override void OnResume()
		{
			// If MainPage is not a NavigationPage, the cast gives null and AppResumeEvent is
			// published with a null title.
			var currentPage = (this.MainPage as NavigationPage)?.CurrentPage;

			var eventAggregator = this.Container.Resolve<IEventAggregator>();
			// Subscribers receive only the page title, not the page object.
			eventAggregator?.GetEvent<AppResumeEvent>().Publish(currentPage?.Title);

			IsInForeground = true;

			base.OnResume();
		}

		protected override void OnSleep()
		{
			try
			{
				// Wait blocks until pending user-account cache writes are flushed, so they are
				// stored before the app is suspended. Any exception from the flush is swallowed,
				// so the sleep event and flag update below still happen.
				if (Akavache.BlobCache.UserAccount != null)
					Akavache.BlobCache.UserAccount.Flush().Wait();
			}
			catch (Exception)
			{
			}

			// Holds the current page itself, not its name. As in OnResume, a null title is
			// published when MainPage is not a NavigationPage.
			var currentPageName = (this.MainPage as NavigationPage)?.CurrentPage;

			var eventAggregator = this.Container.Resolve<IEventAggregator>();
			eventAggregator?.GetEvent<AppSleepEvent>().Publish(currentPageName?.Title);

			// Cleared only after AppSleepEvent is published, so subscribers still see the app as
			// in the foreground.
			IsInForeground = false;

			base.OnSleep();
		}

		private void OnForegroundPushNotificationEvent(NotificationContent obj)
		{
			// Shows the push content as an alert on the UI thread, with only a cancel button whose
			// text comes from AppResources.
			ApplicationOnMainThread.BeginInvokeOnMainThread(async () =>
			{
				await this.Container.Resolve<IPageDialogService>()?.DisplayAlertAsync(obj.Title, obj.Body, AppResources.CancelBtnAlert);
			});
		}

		/// <summary>
		/// Shows the received push content again as an immediate local notification instead of an
		/// alert.
		/// </summary>
		private void OnLocalNotificationEvent(NotificationContent obj)
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
			{
				var notificationService = this.Container.Resolve<ILocalNotificationService>();
				// Tags the notification's extra data with type "PushToLocalNotification",
				// serialized with the plugin's own serializer, so its origin can be recognized
				// when it is read back.
				var extraData = new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("type", "PushToLocalNotification") };
				var extraDataAsString = LocalNotificationCenter.Serializer.Serialize(extraData);
				notificationService.ShowImmediately(0, obj.Title, obj.Body, extraDataAsString);
			});
		}

		#endregion
	}
}
