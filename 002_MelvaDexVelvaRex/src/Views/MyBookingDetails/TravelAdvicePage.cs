using Xamarin.Forms;
using MelvaDex.CommonCode.CustomControls;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\MyBookingDetails\\TravelAdvicePage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TravelAdvicePage : global::MelvaDex.VelvaRex.Views.BasePage
    {
        private const string AdviceLabelStyleKey = "DafTravelAdviceLabelStyleB";

        private static DataTemplate CreateVoucherDescriptionTemplate()
        {
            // The factory runs once per row, so every cell gets its own label.
            return new DataTemplate(() => CreateAdviceLabelCell("VoucherDescription"));
        }

        private static DataTemplate CreateAdviceTextTemplate()
        {
            // The "." path binds the label to the whole item, so each advice entry is shown as its
            // own text rather than through a property.
            return new DataTemplate(() => CreateAdviceLabelCell("."));
        }

        private static ViewCell CreateAdviceLabelCell(string bindingPath)
        {
            var label = new ScaledLabel();
            // A dynamic resource lets the label pick up the style whenever the key is defined or
            // replaced later, instead of failing when it is missing at creation.
            label.SetDynamicResource(VisualElement.StyleProperty, AdviceLabelStyleKey);
            label.SetBinding(Label.TextProperty, new Binding(bindingPath));

            var layout = new StackLayout();
            layout.Children.Add(label);

            return new ViewCell { View = layout };
        }
	}
}
