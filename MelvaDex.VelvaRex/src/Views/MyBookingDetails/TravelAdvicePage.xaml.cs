/*
 * Makes the page's collapsible sections behave as an accordion. All the expanders share one click
 * handler, which collapses every other open section. For the notes and things-to-do sections, a
 * click on the section that is already open runs a view-model command and then collapses that
 * section. The first appearance opens the price summary section. After a click, if any section is
 * still open, the view model's general expander command runs with the clicked header.
 */
using MelvaDex.CommonCode.EventData;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views.MyBookingDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TravelAdvicePage : BasePage
    {
        /// <summary>
        /// Set on the first OnAppearing; once true, every later OnAppearing returns at once.
        /// </summary>
        public bool m_pageInitialised = false;
        public TravelAdvicePage()
        {
            InitializeComponent();
            SetListTemplates();
            // All eight expanders share this handler, which tells them apart by comparing each
            // expander's Header with e.ExpanderHeader.
            xPriceSummaryExpander.Clicked += OnExpanderClicked;
            xMyNotesExpander.Clicked += OnExpanderClicked;
            xVouchersExpander.Clicked += OnExpanderClicked;
            xPassportsAndVisasExpander.Clicked += OnExpanderClicked;
            xThingsToDoExpander.Clicked += OnExpanderClicked;
            xHealthAndSafetyExpander.Clicked += OnExpanderClicked;
            xBookingConditionsExpander.Clicked += OnExpanderClicked;
            xBaggageAllowanceExpander.Clicked += OnExpanderClicked;
        }

        protected override void OnAppearing()
        {
            // Later appearances return before base.OnAppearing, so the price summary is forced
            // open only on the first appearance.
            if (m_pageInitialised)
            {
                return;
            }
            m_pageInitialised = true;


            xPriceSummaryExpander.IsExpanded = true;

            base.OnAppearing();   // Raise OnAppearing for Prism
        }

        private void OnExpanderClicked(object sender, ExpanderEventArgs e)
        {
            // Each check collapses an open expander whose header is not the clicked one, so no
            // section other than the clicked one stays open.
            if (xPriceSummaryExpander.IsExpanded == true && xPriceSummaryExpander.Header != e.ExpanderHeader)
            {
                xPriceSummaryExpander.IsExpanded = false;
            }

            // Clicking the notes section while it is already open runs the notes command with the
            // header, then collapses the section.
            if (xMyNotesExpander.IsExpanded == true && xMyNotesExpander.Header != e.ExpanderHeader)
            {
                xMyNotesExpander.IsExpanded = false;
            }
            else if (xMyNotesExpander.IsExpanded == true && xMyNotesExpander.Header == e.ExpanderHeader)
            {
                (BindingContext as TravelAdvicePageViewModel)?.MyNotesExpanderTappedCommand.Execute(e.ExpanderHeader);
                xMyNotesExpander.IsExpanded = false;
            }

            if (xVouchersExpander.IsExpanded == true && xVouchersExpander.Header != e.ExpanderHeader)
            {
                xVouchersExpander.IsExpanded = false;
            }
            if (xPassportsAndVisasExpander.IsExpanded == true && xPassportsAndVisasExpander.Header != e.ExpanderHeader)
            {
                xPassportsAndVisasExpander.IsExpanded = false;
            }
            // Same pattern as notes: if things-to-do is already open and clicked, its command runs
            // before the section collapses.
            if (xThingsToDoExpander.IsExpanded == true && xThingsToDoExpander.Header != e.ExpanderHeader)
            {
                xThingsToDoExpander.IsExpanded = false;
            }
            else if (xThingsToDoExpander.IsExpanded == true && xThingsToDoExpander.Header == e.ExpanderHeader)
            {
                (BindingContext as TravelAdvicePageViewModel)?.ThingsToDoExpanderTappedCommand?.Execute(e.ExpanderHeader);
                xThingsToDoExpander.IsExpanded = false;
            }
            if (xHealthAndSafetyExpander.IsExpanded == true && xHealthAndSafetyExpander.Header != e.ExpanderHeader)
            {
                xHealthAndSafetyExpander.IsExpanded = false;
            }
            if (xBookingConditionsExpander.IsExpanded == true && xBookingConditionsExpander.Header != e.ExpanderHeader)
            {
                xBookingConditionsExpander.IsExpanded = false;
            }
            if (xBaggageAllowanceExpander.IsExpanded == true && xBaggageAllowanceExpander.Header != e.ExpanderHeader)
            {
                xBaggageAllowanceExpander.IsExpanded = false;
            }

            // For example, opening vouchers while the price summary is open first collapses the
            // price summary. The general command then fires with the vouchers header only if
            // vouchers reads as expanded.
            if (xPriceSummaryExpander.IsExpanded || xMyNotesExpander.IsExpanded || xVouchersExpander.IsExpanded || xPassportsAndVisasExpander.IsExpanded || xThingsToDoExpander.IsExpanded ||
                xHealthAndSafetyExpander.IsExpanded || xBookingConditionsExpander.IsExpanded || xBaggageAllowanceExpander.IsExpanded)
            {
                (BindingContext as TravelAdvicePageViewModel)?.ExpanderTappedCommand.Execute(e.ExpanderHeader);
            }
        }
    }
}
