// Stand-in for Prism.Forms' Prism.Services.Dialogs.Xaml.DialogLayout attached properties.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Services.Dialogs.Xaml")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]

namespace Prism.Services.Dialogs.Xaml
{
    /// <summary>
    /// Sizing and closing options a dialog view declares for its overlay.
    /// </summary>
    public static class DialogLayout
    {
        /// <summary>
        /// This stub defines only these three attached properties. Prism.Forms' DialogLayout also
        /// has others, such as UseMask, MaskStyle and LayoutBounds, which XAML cannot set here.
        /// </summary>
        public static readonly BindableProperty RelativeWidthRequestProperty =
            BindableProperty.CreateAttached("RelativeWidthRequest", typeof(double?), typeof(DialogLayout), null);

        public static readonly BindableProperty RelativeHeightRequestProperty =
            BindableProperty.CreateAttached("RelativeHeightRequest", typeof(double?), typeof(DialogLayout), null);

        public static readonly BindableProperty CloseOnBackgroundTappedProperty =
            BindableProperty.CreateAttached("CloseOnBackgroundTapped", typeof(bool?), typeof(DialogLayout), null);

        public static double? GetRelativeWidthRequest(BindableObject bindable) => (double?)bindable.GetValue(RelativeWidthRequestProperty);

        public static void SetRelativeWidthRequest(BindableObject bindable, double? value) => bindable.SetValue(RelativeWidthRequestProperty, value);

        public static double? GetRelativeHeightRequest(BindableObject bindable) => (double?)bindable.GetValue(RelativeHeightRequestProperty);

        public static void SetRelativeHeightRequest(BindableObject bindable, double? value) => bindable.SetValue(RelativeHeightRequestProperty, value);

        public static bool? GetCloseOnBackgroundTapped(BindableObject bindable) => (bool?)bindable.GetValue(CloseOnBackgroundTappedProperty);

        public static void SetCloseOnBackgroundTapped(BindableObject bindable, bool? value) => bindable.SetValue(CloseOnBackgroundTappedProperty, value);
    }
}
