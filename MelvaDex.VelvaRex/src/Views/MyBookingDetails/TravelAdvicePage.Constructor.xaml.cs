/*
 * Builds the page from its XAML markup, which the XamlCompilation attribute has compiled at build
 * time, through a constructor that takes no arguments.
 */
using Akavache;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MelvaDex.CommonCode;
using MelvaDex.CommonCode.CustomControls;
using MelvaDex.CommonCode.Interfaces.Services;
using MelvaDex.CommonCode.Services.Akavache;
using MelvaDex.CommonCode.ToCERP;
using MelvaDex.VelvaRex.Constants;
using MelvaDex.VelvaRex.Extensions;
using MelvaDex.VelvaRex.Models.CommonUtility;
using MelvaDex.VelvaRex.Services;
using MelvaDex.VelvaRex.Services.Interfaces;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TravelAdvicePage : BasePage
	{
		public TravelAdvicePage()
		{
			// Named XAML elements stay null until this call creates and assigns them, so any code
			// using them must come after it.
			InitializeComponent();
		}
	}
}
