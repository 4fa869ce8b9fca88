using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Themes
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class VoucherTheme: global::Xamarin.Forms.ResourceDictionary
  {
    public VoucherTheme()
    {
      // Loads the XAML; SymerioButtonStyle must already resolve here or loading fails.
      InitializeComponent();
    }
  }
}
