/*
 * Code-behind that feeds email suggestions into an AutoSuggestBox from the bound
 * EmailVouchersPageViewModel. Each user keystroke either clears the suggestions or asks the view
 * model to refresh MyFilteredDeviceEmails and then shows that list.
 */
using MelvaDex.CommonCode.CustomControls;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;

using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails.FullItinerary
{
    public partial class EmailVouchersPage : BasePage
    {
        public EmailVouchersPage()
        {
            InitializeComponent();
        }

        private async void OnTextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            AutoSuggestBox box = (AutoSuggestBox)sender;

            // Only text the user typed is handled; changes with any other reason leave the
            // suggestions untouched.
            if (e.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                // Example: "ab" (2 characters) or whitespace clears both lists, while "abc"
                // triggers a lookup.
                if (string.IsNullOrWhiteSpace(box.Text) || box.Text.Length < 3)
                {
                    if (BindingContext is EmailVouchersPageViewModel viewModel)
                    {
                        viewModel.MyFilteredDeviceEmails = null;
                        box.ItemsSource = null;
                    }
                }
                else
                {
                    EmailVouchersPageViewModel viewModel = BindingContext as EmailVouchersPageViewModel;
                    await viewModel?.GetEmailSuggestionsAsync(box.Text);
                    // The list is read only after the awaited lookup finishes, so the box shows
                    // the refreshed results.
                    box.ItemsSource = viewModel?.MyFilteredDeviceEmails;
                }
            }
        }
    }
}
