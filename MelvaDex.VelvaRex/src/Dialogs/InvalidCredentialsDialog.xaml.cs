/*
 * Shows a dialog frame that grows to 0.90 relative height whenever its bound view model asks for
 * entry controls. It checks this on every size change of the root grid and on each dialog-opened
 * event, which is handled on the UI thread. The constructor subscribes to that event, and only
 * Dispose removes the subscription.
 */
using System;
using MelvaDex.CommonCode.Events;
using MelvaDex.VelvaRex.Dialogs;
using Prism.Events;
using Prism.Ioc;
using Prism.Services.Dialogs;
using Prism.Services.Dialogs.Xaml;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FormsApplication = Xamarin.Forms.Application;

namespace MelvaDex.VelvaRex.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvalidCredentialsDialog : Frame, IDisposable
    {
        public InvalidCredentialsDialog()
        {
            InitializeComponent();

            // Clears the placeholder text that the XAML gave the three entries.
            xRefEntry.Placeholder = string.Empty;
            xFirstNameEntry.Placeholder = string.Empty;
            xLastNameEntry.Placeholder = string.Empty;

            ((App)FormsApplication.Current).Container.Resolve<IEventAggregator>().GetEvent<DialogOpenedEvent>().Subscribe(OnDialogOpenedEvent, ThreadOption.UIThread);

            // Reapplies the 0.90 height each time the root grid is resized, but only while the
            // binding context is this view model and it shows entry controls.
            xRootGrid.SizeChanged += (sender, args) =>
            {
                if (this.BindingContext is InvalidCredentialsDialogViewModel viewModel && viewModel.ShowEntryControls)
                    DialogLayout.SetRelativeHeightRequest(this, 0.90);
            };
        }

        /// <summary>
        /// Unsubscribes from the same event aggregator in the app container; without this, later
        /// dialog-opened events still call the handler.
        /// </summary>
        public void Dispose()
        {
            ((App)FormsApplication.Current).Container.Resolve<IEventAggregator>().GetEvent<DialogOpenedEvent>().Unsubscribe(OnDialogOpenedEvent);
        }

        private void OnDialogOpenedEvent()
        {
            var viewModel = this.BindingContext as InvalidCredentialsDialogViewModel;
            if (viewModel != null && viewModel.ShowEntryControls)
                DialogLayout.SetRelativeHeightRequest(this, 0.90);

            // Runs even when entry controls are hidden, and is skipped when the binding context is
            // not this view model.
            viewModel?.HideKeyboard();
        }
    }
}
