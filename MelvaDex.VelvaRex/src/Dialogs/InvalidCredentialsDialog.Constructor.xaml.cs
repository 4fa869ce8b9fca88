/*
 * Code-behind for the invalid-credentials dialog; the constructor loads its XAML layout through
 * InitializeComponent.
 */
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvalidCredentialsDialog
    {
        public InvalidCredentialsDialog()
        {
            InitializeComponent();
        }
    }
}
