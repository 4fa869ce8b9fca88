/*
 * Frame-based dialog that loads its compiled XAML layout, then clears one named control's
 * placeholder text.
 */
using MelvaDex.CommonCode.Triggers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccountDialog : Frame
    {
        public DeleteAccountDialog()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which assigns this XAML-named field.
            xShowCurrentPasswordEntry.Placeholder = string.Empty;
        }
    }
}
