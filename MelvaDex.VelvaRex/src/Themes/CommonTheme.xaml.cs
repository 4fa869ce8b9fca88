/*
 * A resource dictionary with compiled XAML, which fills itself from its paired XAML when
 * constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonTheme : ResourceDictionary
    {
        public CommonTheme()
        {
            InitializeComponent();
        }
    }
}
