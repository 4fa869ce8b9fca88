/*
 * Code-behind for a login page that tells its view model, on each size change, whether it is an
 * iOS tablet in landscape.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MelvaDex.VelvaRex.ViewModels;


namespace MelvaDex.VelvaRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : BasePage
    {
        public LoginPage()
        {
            InitializeComponent();

            this.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // A square size, with Width equal to Height, counts as portrait.
            bool actualIsLandscape = (Width > Height);

            // Any other binding context, including null, leaves everything unchanged.
            if (BindingContext is LoginPageViewModel actualViewModel)
            {
                // Only iOS tablets in landscape set true; Android landscape, for example, sets
                // false.
                if (actualIsLandscape && Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
                {
                    actualViewModel.IsAppleTabletInLandscapeMode = true;
                }
                else
                {
                    actualViewModel.IsAppleTabletInLandscapeMode = false;
                }
            }
        }
    }
}
