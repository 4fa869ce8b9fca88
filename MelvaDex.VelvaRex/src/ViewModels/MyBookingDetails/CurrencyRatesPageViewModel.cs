using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Navigation;
using Prism.Services;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    /// <summary>
    /// Converts a keypad-entered amount between two of a booking's currencies. The conversion uses
    /// each currency's rate against the rate-1.0 currency.
    /// </summary>
    public class CurrencyRatesPageViewModel : ViewModelBase
    {
        #region Constants

        private const string Tag = "CurrencyRatesPageViewModel - ";
        private const string CurrencyRatesPageEventTag = "CurrencyRatesPage: ";
        private const string ConvertButtonTapped = CurrencyRatesPageEventTag + "Convert button tapped";
        private const string ChangeSelectedToCurrencyActionTapped = CurrencyRatesPageEventTag + "Change selected to currency action tapped";
        private const string SwapCurrenciesIconTapped = CurrencyRatesPageEventTag + "Swap currencies icon tapped";
        
        /// <summary>
        /// Neither flag path is used within this class.
        /// </summary>
        private const string FlagIconsFolderAbsolutePath = "resource://MelvaDex.VelvaRex.Assets.Flags.";
        private const string FlagIconsFolderRelativePath = "Assets.Flags";

        #endregion

        #region Variables

        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_dialogService;
        /// <summary>
        /// Created empty in the constructor and never filled within this class.
        /// </summary>
        private List<RegionInfo> m_flagRegionInfoList;
        private ObservableCollection<Currency> m_myCurrencies;
        private Currency m_selectedFromCurrency;
        private Currency m_selectedToCurrency;
        /// <summary>
        /// Starts at 1, so the page first shows the rate for one unit.
        /// </summary>
        private decimal m_inputValue = decimal.One;
        private decimal m_outputValue;
        private bool m_showChangeSelectedToCurrencyOption;
        private string m_inputValueDescription;
        private string m_outputValueDescription;
        private string m_rateUpdatedDescription;
        private DelegateCommand m_swapCurrenciesCommand;
        private DelegateCommand<string> m_inputNumberCommand;
        private DelegateCommand m_changeSelectedToCurrencyCommand;
        private DelegateCommand m_deleteLastInputNumberCommand;

        #endregion

        #region  Constructor

        public CurrencyRatesPageViewModel(INavigationService navigationService,
            IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_dialogService = dialogService;

            m_flagRegionInfoList = new List<RegionInfo>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets MyCurrencies
        /// </summary>
        /// <value>The status</value>
        public ObservableCollection<Currency> MyCurrencies
        {
            get => m_myCurrencies;
            set => SetProperty(ref m_myCurrencies, value);
        }

        /// <summary>
        /// Gets or sets SelectedFromCurrency
        /// </summary>
        /// <value>The status</value>
        public Currency SelectedFromCurrency
        {
            get => m_selectedFromCurrency;
            set => SetProperty(ref m_selectedFromCurrency, value);
        }

        /// <summary>
        /// Gets or sets SelectedToCurrency
        /// </summary>
        /// <value>The status</value>
        public Currency SelectedToCurrency
        {
            get => m_selectedToCurrency;
            set => SetProperty(ref m_selectedToCurrency, value);
        }

        public decimal InputValue
        {
            get => m_inputValue;
            set => SetProperty(ref m_inputValue, value);
        }

        public decimal OutputValue
        {
            get => m_outputValue;
            set => SetProperty(ref m_outputValue, value);
        }

        /// <summary>
        /// Gets or sets ShowChangeSelectedToCurrencyOption
        /// When there are more than 2 currencies in the payload
        /// </summary>
        public bool ShowChangeSelectedToCurrencyOption
        {
            get => m_showChangeSelectedToCurrencyOption;
            set => SetProperty(ref m_showChangeSelectedToCurrencyOption, value);
        }

        /// <summary>
        /// Gets or sets InputValueDescription
        /// </summary>
        /// <value>The status</value>
        public string InputValueDescription
        {
            get => m_inputValueDescription;
            set => SetProperty(ref m_inputValueDescription, value);
        }

        /// <summary>
        /// Gets or sets OutputValueDescription
        /// </summary>
        /// <value>The status</value>
        public string OutputValueDescription
        {
            get => m_outputValueDescription;
            set => SetProperty(ref m_outputValueDescription, value);
        }

        /// <summary>
        /// Gets or sets RateUpdatedDescription
        /// </summary>
        /// <value>The status</value>
        public string RateUpdatedDescription
        {
            get => m_rateUpdatedDescription;
            set => SetProperty(ref m_rateUpdatedDescription, value);
        }


        #endregion

        #region Methods

        /// <inheritdoc />
        public override async void Initialize(INavigationParameters parameters)
        {
            // Note that is it better to specify it Page XAML for consistency and less code but this way or doing it works as well
            Title = AppResources.CurrencyRatesTitlePage;

            // Check if parameters has the expected value: you can do checks to see if the right paramentes are passed and so on
            if (parameters.ContainsKey("booking"))
            {
                var booking = (Booking)parameters["booking"];

                var currencies = booking.Currencies;

                // Needs at least two currencies to convert. A null list or a single currency shows
                // an alert and goes back instead.
                if (currencies?.Count > 1)
                {
                    MyCurrencies = new ObservableCollection<Currency>(currencies);

                    // The setter above already raises this notification, so the view receives it
                    // twice.
                    RaisePropertyChanged(nameof(MyCurrencies));

                    // The picker for another target currency is only worth showing when there is a
                    // third currency to choose from.
                    if (MyCurrencies.Count > 2)
                    {
                        ShowChangeSelectedToCurrencyOption = true;
                    }

                    //Set From and To currencies
                    //For bookings there will always only be two currencies.
                    //One that is 1.0 and one less than  1.0 with some value
                    //One being GBP the other being the native currency of the booking
                    IsBusy = true;

                    // Each rate-1.0 currency seen before the loop stops becomes From, and the first
                    // other currency becomes To. The loop stops at a non-base currency once From is
                    // set. If no currency has rate 1.0, From stays null and no conversion runs.
                    foreach (Currency currency in MyCurrencies)
                    {
                        if (Math.Abs(currency.Rate - 1.0) < double.Epsilon)
                        {
                            SelectedFromCurrency = currency;
                        }
                        else
                        {
                            if (SelectedToCurrency == null)
                            {
                                SelectedToCurrency = currency;
                            }

                            if (SelectedFromCurrency != null)
                            {
                                break;
                            }
                        }
                    }

                    // Produces the initial output for the default input of 1.
                    await ConvertInputValueAsync();

                    IsBusy = false;
                }
                else
                {
                    await m_dialogService.DisplayAlertAsync(AppResources.UnavailableTitleAlert,
                        AppResources.LessThanTwoCurrenciesBookingMessageAlert,
                        AppResources.CancelBtnAlert);

                    await m_navigationService.GoBackAsync();
                }
            }

            // The base call runs after the awaits, so it happens after any alert or back
            // navigation.
            base.Initialize(parameters);
        }
        
        /// <summary>
        /// Gets the SwapCurrenciesCommand command.
        /// </summary>
        /// <value>The SwapCurrenciesCommand command.</value>
        public DelegateCommand SwapCurrenciesCommand => m_swapCurrenciesCommand ?? (m_swapCurrenciesCommand =
                                                            new DelegateCommand(ExecuteSwapCurrenciesCommand,
                                                                CanExecuteSwapCurrenciesCommand));

        /// <summary>
        /// Determines whether this instance [can execute SwapCurrenciesCommand command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can execute SwapCurrenciesCommand command]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteSwapCurrenciesCommand()
        {
            return true;
        }

        /// <summary>
        /// SwapCurrenciesCommand.
        /// </summary>
        private async void ExecuteSwapCurrenciesCommand()
        {
            var properties = new Dictionary<string, string>
            {
                {"LoginId", Settings.LoginId.ToString() }
            };

            Analytics.TrackEvent(SwapCurrenciesIconTapped, properties);

            // Swapping changes only which rate divides which. For example, rates 1.0 and 1.25 give
            // 10 becoming 12.50 one way and 8.00 the other.
            Currency swap = SelectedFromCurrency;
            
            SelectedFromCurrency = SelectedToCurrency;
            
            SelectedToCurrency = swap;

            await ConvertInputValueAsync();
        }

        /// <summary>
        /// Gets the InputNumberCommand command.
        /// </summary>
        /// <value>The InputNumberCommand command.</value>
        public DelegateCommand<string> InputNumberCommand => m_inputNumberCommand ?? (m_inputNumberCommand =
                                                                 new DelegateCommand<string>(ExecuteInputNumberCommand,
                                                                     CanExecuteInputNumberCommand));

        /// <summary>
        /// Determines whether this instance [can execute InputNumberCommand command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can execute InputNumberCommand command]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteInputNumberCommand(string parameter)
        {
            return true;
        }

        /// <summary>
        /// InputNumberCommand.
        /// </summary>
        private async void ExecuteInputNumberCommand(string parameter)
        {
            // Accepts only single digits 0 to 9. Any other parameter, such as "10", "-1" or null,
            // is ignored.
            if (int.TryParse(parameter, out var number) && number > -1 && number < 10)
            {
                // A digit is appended to the current value's text. An input of 12 and the digit 3
                // gives "123", and the initial 1 followed by the digit 5 gives 15. Both ToString
                // and Parse use the current culture.
                string newValue = InputValue.ToString() + parameter;

                try
                {
                    // A parse failure, including an overflow past the decimal range, is swallowed
                    // and leaves the input unchanged.
                    decimal count = decimal.Parse(newValue);

                    InputValue = count;

                    await ConvertInputValueAsync();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Gets the ChangeSelectedToCurrencyCommand command.
        /// </summary>
        /// <value>The ChangeSelectedToCurrencyCommand command.</value>
        public DelegateCommand ChangeSelectedToCurrencyCommand => m_changeSelectedToCurrencyCommand ?? (m_changeSelectedToCurrencyCommand =
                                                                      new DelegateCommand(
                                                                          ExecuteChangeSelectedToCurrencyCommand,
                                                                          CanExecuteChangeSelectedToCurrencyCommand));

        /// <summary>
        /// Determines whether this instance [can execute ChangeSelectedToCurrencyCommand command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can execute ChangeSelectedToCurrencyCommand command]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteChangeSelectedToCurrencyCommand()
        {
            return true;
        }

        /// <summary>
        /// ChangeSelectedToCurrencyCommand.
        /// </summary>
        private async void ExecuteChangeSelectedToCurrencyCommand()
        {
            var properties = new Dictionary<string, string>
            {
                {"LoginId", Settings.LoginId.ToString() }
            };

            Analytics.TrackEvent(ChangeSelectedToCurrencyActionTapped, properties);

            //Only display the other currencies in the list that are
            //not the currently To Currency Selected or From Currency Selected
            IEnumerable<string> otherCurrencies = MyCurrencies.Where(x => x.Name != SelectedToCurrency?.Name)
                .Where(x => x.Name != SelectedFromCurrency?.Name)
                .Select(c => c.Name);

            // Cancel returns the cancel text or null, and neither matches a name, so nothing
            // changes.
            string currencySelected = await m_dialogService.DisplayActionSheetAsync(AppResources.SelectToCurrencyTitle,
                AppResources.CancelBtn,
                null, otherCurrencies.ToArray());

            IEnumerable<Currency> currencyNameFound = MyCurrencies.Where(c =>
                c.Name.Equals(currencySelected));

            // Requires exactly one match, so duplicate names leave the selection unchanged.
            if (currencyNameFound.Count() == 1)
            {
                SelectedToCurrency = currencyNameFound.FirstOrDefault();

                await ConvertInputValueAsync();
            }
        }

        /// <summary>
        /// Gets the DeleteLastInputNumberCommand command.
        /// </summary>
        /// <value>The DeleteLastInputNumberCommand command.</value>
        public DelegateCommand DeleteLastInputNumberCommand => m_deleteLastInputNumberCommand ?? (m_deleteLastInputNumberCommand =
                                                                   new DelegateCommand(
                                                                       ExecuteDeleteLastInputNumberCommand,
                                                                       CanExecuteDeleteLastInputNumberCommand));

        /// <summary>
        /// Determines whether this instance [can execute DeleteLastInputNumberCommand command].
        /// </summary>
        /// <returns><c>true</c> if this instance [can execute DeleteLastInputNumberCommand command]; otherwise, <c>false</c>.</returns>
        private bool CanExecuteDeleteLastInputNumberCommand()
        {
            return true;
        }

        /// <summary>
        /// DeleteLastInputNumberCommand.
        /// </summary>
        private async void ExecuteDeleteLastInputNumberCommand()
        {
            // A zero input has no digit to remove; the method does nothing.
            if (InputValue > decimal.Zero)
            {
                string inputValueAsString = InputValue.ToString();

                // Drops the last character of the decimal text: 123 becomes 12. A value with a
                // fractional part loses its last fractional digit, and one that ends in a
                // separator keeps the separator.
                string newValue = inputValueAsString.Remove(inputValueAsString.Count() - 1);

                // A non-empty result is parsed as the new input, and parse failures are swallowed.
                if (newValue.Count() > 0)
                {
                    try
                    {
                        decimal count = decimal.Parse(newValue);

                        InputValue = count;

                        await ConvertInputValueAsync();
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                else if (newValue.Count() == 0)
                {
                    // The output is zeroed here because ConvertInputValueAsync skips zero input
                    // and would leave the old result showing.
                    InputValue = decimal.Zero;
                    OutputValue = decimal.Zero;
                }
            }
        }

        private async Task ConvertInputValueAsync()
        {
            // With zero input or either currency unset, nothing happens and the previous output
            // stays.
            if (InputValue > decimal.Zero && SelectedFromCurrency != null && SelectedToCurrency != null)
            {
                try
                {
                    // Converts through the rate-1.0 base currency. For example, 10 with From rate
                    // 1.0 and To rate 1.25 gives 10 × 1.25 = 12.50. The reverse direction gives 10
                    // × 0.8 = 8.00.
                    decimal value = InputValue * Convert.ToDecimal(SelectedToCurrency.Rate / SelectedFromCurrency.Rate);
                    // Math.Round on a decimal defaults to banker's rounding, so 2.345 becomes
                    // 2.34.
                    OutputValue = Math.Round(value, 2);

                    // Shows the update time of the To currency only.
                    RateUpdatedDescription = AppResources.RateUpdatedLabel + SelectedToCurrency.LastUpdatedDateObj;
                }
                catch (Exception)
                {
                    // Conversion failures, such as Convert.ToDecimal overflowing on an extreme or
                    // non-finite rate ratio, show an alert and keep the previous output.
                    await m_dialogService.DisplayAlertAsync(AppResources.CurrencyConversionErrorTitleAlert,
                        AppResources.PleaseTryAgainMessageAlert,
                        AppResources.CancelBtnAlert);
                }
            }
        }

        #endregion
    }
}
