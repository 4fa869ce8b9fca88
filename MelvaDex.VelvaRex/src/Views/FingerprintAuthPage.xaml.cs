/*
 * Recomputes a view-model flag on each page resize: true only for iOS with the Desktop idiom when
 * the page is wider than tall.
 */
using MelvaDex.VelvaRex.ViewModels;
using System;
using Xamarin.Forms;

namespace MelvaDex.VelvaRex.Views
{
    public partial class FingerprintAuthPage : BasePage
    {
        #region Constructor
        public FingerprintAuthPage()
        {
            InitializeComponent();
            // Width and Height are only meaningful once layout runs, so the check runs on each
            // resize.
            SizeChanged += OnSizeChanged;

            //make setting placeholder wait until xamarin forms drawn
            xShowPasswordEntry.Placeholder = string.Empty;
        }
        #endregion
        #region Private Methods
        private void OnSizeChanged(object sender, EventArgs e)
        {
            //detect apple ipad in landscape mode
            bool inLandscapeMode = this.Width > this.Height;
            // With any other binding context, nothing is set.
            if (this.BindingContext is FingerprintAuthPageViewModel fingerprintAuthPageViewModel)
            {
                if (inLandscapeMode && Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Desktop)
                {
                    fingerprintAuthPageViewModel.IsAppleTabletInLandscapeMode = true;
                    return;
                }
                // Any other case clears the flag, so rotating back resets it.
                fingerprintAuthPageViewModel.IsAppleTabletInLandscapeMode = false;
            }
        }
        #endregion
    }
}
