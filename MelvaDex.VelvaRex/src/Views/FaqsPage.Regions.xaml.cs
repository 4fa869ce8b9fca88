using MelvaDex.CommonCode.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqsPage : BasePage
    {
        #region Public Methods
        #endregion

        #region Private Methods
        #endregion
    }
}
