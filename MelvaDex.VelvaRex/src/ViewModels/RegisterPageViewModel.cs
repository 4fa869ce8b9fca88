/*
 * Collects the fields of the account sign-up form and submits them. SignUp validates them locally,
 * creates the account, syncs bookings and then goes to account verification. Analytics events
 * record each stage of a sign-up attempt. The optional fromPage navigation parameter chooses which
 * verification route is used. A separate command checks whether the entered username is free.
 */
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.ViewModels
{
	public class RegisterPageViewModel : ViewModelBase
	{
		private const string Tag = "RegisterPageViewModel - ";
		private const string RegisterPageEventTag = "RegisterPage: ";
		private const string RegisterButtonTapped = "RegisterPage: Register button tapped";

		private readonly IStatusDataService m_statusDataService;
		private readonly INavigationService m_navigationService;
		private readonly IPageDialogService m_dialogService;
		private readonly IAccountDataService m_accountDataService;
		private readonly IBookingDataService m_bookingDataService;

		private string m_username;
		public string Username
		{
			get => m_username;
			set => SetProperty(ref m_username, value);
		}

		private string m_firstName;
		public string FirstName
		{
			get => m_firstName;
			set => SetProperty(ref m_firstName, value);
		}

		private string m_lastName;
		public string LastName
		{
			get => m_lastName;
			set => SetProperty(ref m_lastName, value);
		}

		private string m_referenceNumber;
		public string ReferenceNumber
		{
			get => m_referenceNumber;
			set => SetProperty(ref m_referenceNumber, value);
		}

		private string m_password;
		public string Password
		{
			get => m_password;
			set => SetProperty(ref m_password, value);
		}

		/// <summary>
		/// Nothing in this class computes this flag; ValidateFieldsAsync only reads it.
		/// </summary>
		private bool m_isPasswordConfirmationValid;
		public bool IsPasswordConfirmationValid
		{
			get => m_isPasswordConfirmationValid;
			set => SetProperty(ref m_isPasswordConfirmationValid, value);
		}

		private bool m_isUsernameValid;
		public bool IsUsernameValid
		{
			get => m_isUsernameValid;
			set => SetProperty(ref m_isUsernameValid, value);
		}

		/// <summary>
		/// Stays empty unless Initialize receives a fromPage parameter; empty is routed the same as
		/// "InitialLoginRegisterPage".
		/// </summary>
		private string m_fromPage = string.Empty;

		public RegisterPageViewModel(IStatusDataService statusDataService, INavigationService navigationService, IPageDialogService dialogService,
			IAccountDataService accountDataService, IBookingDataService bookingDataService) : base(navigationService, dialogService)
		{
			m_statusDataService = statusDataService;
			m_navigationService = navigationService;
			m_dialogService = dialogService;
			m_accountDataService = accountDataService;
			m_bookingDataService = bookingDataService;
		}

		public override void Initialize(INavigationParameters parameters)
		{
			Title = AppResources.RegisterTitlePage;

			//See if a fromPage param has been provided
			if (parameters.ContainsKey("fromPage"))
			{
				m_fromPage = (string)parameters["fromPage"];
			}

			base.Initialize(parameters);
		}

		private DelegateCommand m_signUpCommand;
		public DelegateCommand SignUpCommand =>
			m_signUpCommand ?? (m_signUpCommand = new DelegateCommand(SignUp, CanSignUp).ObservesProperty(() => IsBusy));

		private bool CanSignUp() => !IsBusy;

		private async void SignUp()
		{
			var isValid = await ValidateFieldsAsync();
			if (!isValid)
			{
				Analytics.TrackEvent(RegisterButtonTapped, new Dictionary<string, string>()
				{
					{ "Status", "Client side validation failed" }
				});

				return;
			}
			
			Analytics.TrackEvent(RegisterButtonTapped, new Dictionary<string, string>()
			{
				{ "Status", "Client side validation passed" },
				{ "BookingRef", ReferenceNumber }
			});
			
			IsBusy = true;

			// When online but the database is unreachable, no alert is shown; the method only
			// clears IsBusy.
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				var isReachable = await m_statusDataService.IsDatabaseReachableAsync();

				if (isReachable)
				{
					var success = await m_accountDataService.CreateAccountAsync(ReferenceNumber,
						FirstName, LastName, Username, Password);

					if (success)
					{
						// Analytic to track Account creation
						Analytics.TrackEvent(RegisterButtonTapped, new Dictionary<string, string>()
						{
							{ "Status", "Success - Account created" },
							{ "BookingRef", ReferenceNumber }
						});
						
						//Now sync all bookings locally
						var isSyncSuccess = await m_bookingDataService.SyncAllBookingsAsync();

						// A failed booking sync shows an alert but does not stop the navigation to
						// verification, since the account already exists.
						if (!isSyncSuccess)
						{
							await m_dialogService.DisplayAlertAsync(
								AppResources.BookingsSyncErrorTitleAlert,
								AppResources.BookingsSyncErrorMessageAlert,
								AppResources.CancelBtnAlert);
						}

						// A fromPage value other than empty, "InitialLoginRegisterPage" or
						// "LoginPage" leads to no navigation, and the user stays on this page.
						if (m_fromPage == "InitialLoginRegisterPage" || string.IsNullOrWhiteSpace(m_fromPage))
						{
							await m_navigationService.NavigateAsync("../VerifyAccountPage?fromWhichSignUpPage=InitialLoginRegisterPage");
						}
						else if (m_fromPage == "LoginPage")
						{
							await m_navigationService.NavigateAsync("../VerifyAccountPage?fromWhichSignUpPage=LoginPage");
						}
					}
					else
					{
						// Analytic to track when a Account is not created
						Analytics.TrackEvent(RegisterButtonTapped, new Dictionary<string, string>()
						{
							{ "Status", "Failed - Account not created" },
							{ "BookingRef", ReferenceNumber }
						});
					}
				}
			}
			else
			{
				await m_dialogService.DisplayAlertAsync(
					AppResources.NoNetworkConnectionTitleAlert,
					AppResources.NoNetworkConnectionMessageAlert,
					AppResources.CancelBtnAlert);
			}

			IsBusy = false;
		}

		private DelegateCommand m_checkUsernameAvailabilityCommand;
		public DelegateCommand CheckUsernameAvailabilityCommand =>
			m_checkUsernameAvailabilityCommand ?? (m_checkUsernameAvailabilityCommand = new DelegateCommand(CheckUsernameAvailability, CanCheckUsernameAvailability));

		private bool CanCheckUsernameAvailability() => true;

		private async void CheckUsernameAvailability()
		{
			// A blank username is marked invalid without calling the service.
			if (string.IsNullOrWhiteSpace(Username))
			{
				IsUsernameValid = false;
				return;
			}

			IsUsernameValid = await m_accountDataService.IsUsernameAvailableAsync(Username);
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, showing one alert each time: required
		/// fields, then password format, then password confirmation.
		/// </summary>
		private async Task<bool> ValidateFieldsAsync()
		{
			if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(ReferenceNumber) ||
				string.IsNullOrWhiteSpace(LastName) || string.IsNullOrWhiteSpace(Password))
			{
				await m_dialogService.DisplayAlertAsync(
					AppResources.MissingRequiredFieldsTitleAlert,
					AppResources.MissingCreateAccountFieldsMessageAlert,
					AppResources.CancelBtnAlert);
				return false;
			}

			// Requires at least 8 non-whitespace characters including a digit, an uppercase and a
			// lowercase letter; for example "Abcdefg1" passes and "abcdefg1" fails. The 250 ms
			// limit makes Regex throw a timeout exception instead of running on.
			if (!Regex.IsMatch(Password, @"^(?=.*\d)(?=.*[A-Z])(?=.*[a-z])([^\s]){8,}$", RegexOptions.None, System.TimeSpan.FromMilliseconds(250)))
			{
				await m_dialogService.DisplayAlertAsync(
					AppResources.PasswordRequirmentsTitleAlert,
					AppResources.PasswordRequirementMessageAlert,
					AppResources.CancelBtnAlert);
				return false;
			}

			if (!IsPasswordConfirmationValid)
			{
				await m_dialogService.DisplayAlertAsync(
					AppResources.PasswordMismatchTitleAlert,
					AppResources.PasswordMismatchMessageAlert,
					AppResources.CancelBtnAlert);
				return false;
			}

			return true;
		}
	}
}
