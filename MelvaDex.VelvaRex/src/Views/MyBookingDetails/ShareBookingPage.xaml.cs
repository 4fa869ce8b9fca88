namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	using MelvaDex.VelvaRex.ViewModels.MyBookingDetails;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShareBookingPage : BasePage
	{
		#region Fields

		private Email m_editedEmail;

		#endregion

		/// <summary>
		/// Emails the booking's itinerary to the addresses entered; typing in an address asks for
		/// suggestions from the phone's contacts, and a tapped suggestion fills that address.
		/// </summary>
		public ShareBookingPage()
		{
			this.InitializeComponent();
		}

		#region Event Handlers

		private void OnEmailTextChanged(object sender, TextChangedEventArgs e)
		{
			this.m_editedEmail = (sender as Entry)?.BindingContext as Email;
			(this.BindingContext as ShareBookingPageViewModel)?.GetEmailSuggestionsCommand.Execute(e.NewTextValue ?? string.Empty);
		}

		private void OnSuggestionTapped(object sender, System.EventArgs e)
		{
			if (this.m_editedEmail != null && (sender as Label)?.BindingContext is Email suggestion)
			{
				this.m_editedEmail.Address = suggestion.Address;
			}
		}

		#endregion
	}
}
