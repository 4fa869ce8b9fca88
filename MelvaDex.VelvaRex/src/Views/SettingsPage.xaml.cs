namespace MelvaDex.VelvaRex.Views
{
	using System.Windows.Input;
	using MelvaDex.VelvaRex.ViewModels;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : BasePage
	{
		/// <summary>
		/// The settings menu: account actions, booking housekeeping, the account switches and the
		/// developer section.
		/// </summary>
		public SettingsPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Hands a switch's new value to its command. CanExecute keeps out the values bound while
		/// the page loads and those the view model sets back while it is busy.
		/// </summary>
		private void OnSwitchToggled(object sender, ToggledEventArgs e)
		{
			var viewModel = (SettingsPageViewModel)this.BindingContext;
			ICommand command = sender == this.xHideCancelledBookingsSwitch ? viewModel.ToggleHideCancelledBookingsSettingCommand
				: sender == this.xHidePricingSwitch ? viewModel.ToggleHidePricingIfLoggedOutSettingCommand
				: sender == this.xFingerprintSwitch ? viewModel.ToggleEnableFingerprintAuthSettingCommand
				: viewModel.ToggleUseDevEnvironmentSettingCommand;
			if (command.CanExecute(e.Value))
				command.Execute(e.Value);
		}

		private void OnServerChanged(object sender, CheckedChangedEventArgs e)
		{
			if (e.Value)
				((SettingsPageViewModel)this.BindingContext).SelectedDevEnvironmentItemChangedCommand.Execute();
		}
	}
}
