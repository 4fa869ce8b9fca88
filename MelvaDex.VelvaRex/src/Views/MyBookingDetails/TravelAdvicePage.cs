/*
 * Builds the row templates for the travel advice page's list views and assigns them all in one
 * place. The helpers here make rows that hold one styled label inside a stack layout, with the
 * label text bound to a path on each row's item.
 */
using Xamarin.Forms;
using MelvaDex.CommonCode.CustomControls;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
    public partial class TravelAdvicePage : global::MelvaDex.VelvaRex.Views.BasePage
    {
        /// <summary>
        /// Because the style is applied as a dynamic resource, replacing this resource later
        /// restyles labels that are already shown.
        /// </summary>
        private const string AdviceLabelStyleKey = "DafTravelAdviceLabelStyleB";

        /// <summary>
        /// Gives each list of the page its code-built row template.
        /// </summary>
        private void SetListTemplates()
        {
            this.xPricingItemsListView.ItemTemplate = new DataTemplate(this.CreatePricingItemCell);
            this.xPaymentsListView.ItemTemplate = new DataTemplate(this.CreatePaymentCell);
            this.xMiscellaneousListView.ItemTemplate = this.CreateMiscellaneousItemTemplate();
            this.xAmendmentsListView.ItemTemplate = CreateAdviceTextTemplate();
            this.xVouchersListView.ItemTemplate = this.CreateVoucherItemTemplate();
            this.xStatusCodesListView.ItemTemplate = this.CreateStatusItemTemplate();
            this.xPassportsListView.ItemTemplate = new DataTemplate(this.LoadTravelAdviceTemplate);
            this.xVisasListView.ItemTemplate = new DataTemplate(this.LoadSecondTravelAdviceTemplate);
            this.xTicketsListView.ItemTemplate = this.CreateDescriptionCellTemplate();
            this.xRailCodesListView.ItemTemplate = this.CreateAdviceTextCellTemplate();
            // One CountryTravelAdviceTemplate instance is created here, and its LoadDataTemplate
            // runs for each vaccination row, so those rows share any state it holds.
            this.xVaccinationsListView.ItemTemplate = new DataTemplate(new CountryTravelAdviceTemplate().LoadDataTemplate);
            this.xHealthAdviceListView.ItemTemplate = this.CreateDescriptionCellTemplate();
        }

        private static DataTemplate CreateVoucherDescriptionTemplate()
        {
            // Binds to the item's VoucherDescription property; an item without that property
            // leaves the label text unset.
            return new DataTemplate(() => CreateAdviceLabelCell("VoucherDescription"));
        }

        private static DataTemplate CreateAdviceTextTemplate()
        {
            // The path "." binds to the row's item itself rather than one of its properties.
            return new DataTemplate(() => CreateAdviceLabelCell("."));
        }

        /// <summary>
        /// Each template calls this once per row, so every row gets its own label and layout. The
        /// bindingPath is resolved against that row's item, which becomes the cell's binding
        /// context.
        /// </summary>
        private static ViewCell CreateAdviceLabelCell(string bindingPath)
        {
            var label = new ScaledLabel();
            label.SetDynamicResource(VisualElement.StyleProperty, AdviceLabelStyleKey);
            label.SetBinding(Label.TextProperty, new Binding(bindingPath));

            var layout = new StackLayout();
            layout.Children.Add(label);

            return new ViewCell { View = layout };
        }
	}
}
