using MelvaDex.CommonCode.EventData;
using MelvaDex.VelvaRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelvaDex.VelvaRex.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqsPage : BasePage {
        public bool m_pageInitialised;
        
        public FaqsPage() {
            this.InitializeComponent();
            this.xFaqOneExpander.Clicked += OnExpanderClicked;
            this.xFaqTwoExpander.Clicked += OnExpanderClicked;
            this.xFaqThreeExpander.Clicked += OnExpanderClicked;
            this.xFaqFourExpander.Clicked += OnExpanderClicked;
            this.xFaqFiveExpander.Clicked += OnExpanderClicked;
            this.xFaqSixExpander.Clicked += OnExpanderClicked;
            this.xFaqSevenExpander.Clicked += OnExpanderClicked;
            this.xFaqEightExpander.Clicked += OnExpanderClicked;
            this.xFaqNineExpander.Clicked += OnExpanderClicked;
        }
        
        protected override void OnAppearing() {
            if (this.m_pageInitialised)
                return;
            this.m_pageInitialised = true;
            this.xFaqOneExpander.IsExpanded = true;
            base.OnAppearing();
        }
        
        private void OnExpanderClicked(object sender, ExpanderEventArgs e) {
            if (this.xFaqOneExpander.IsExpanded && this.xFaqOneExpander.Header != e.ExpanderHeader)
                this.xFaqOneExpander.IsExpanded = false;
            if (this.xFaqTwoExpander.IsExpanded && this.xFaqTwoExpander.Header != e.ExpanderHeader)
                this.xFaqTwoExpander.IsExpanded = false;
            if (this.xFaqThreeExpander.IsExpanded && this.xFaqThreeExpander.Header != e.ExpanderHeader)
                this.xFaqThreeExpander.IsExpanded = false;
            if (this.xFaqFourExpander.IsExpanded && this.xFaqFourExpander.Header != e.ExpanderHeader)
                this.xFaqFourExpander.IsExpanded = false;
            if (this.xFaqFiveExpander.IsExpanded && this.xFaqFiveExpander.Header != e.ExpanderHeader)
                this.xFaqFiveExpander.IsExpanded = false;
            if (this.xFaqSixExpander.IsExpanded && this.xFaqSixExpander.Header != e.ExpanderHeader)
                this.xFaqSixExpander.IsExpanded = false;
            if (this.xFaqSevenExpander.IsExpanded && this.xFaqSevenExpander.Header != e.ExpanderHeader)
                this.xFaqSevenExpander.IsExpanded = false;
            if (this.xFaqEightExpander.IsExpanded && this.xFaqEightExpander.Header != e.ExpanderHeader)
                this.xFaqEightExpander.IsExpanded = false;
            if (this.xFaqNineExpander.IsExpanded && this.xFaqNineExpander.Header != e.ExpanderHeader)
                this.xFaqNineExpander.IsExpanded = false;
            bool anyEnabled = this.xFaqOneExpander.IsEnabled
                || this.xFaqTwoExpander.IsEnabled
                || this.xFaqThreeExpander.IsEnabled
                || this.xFaqFourExpander.IsEnabled
                || this.xFaqFiveExpander.IsEnabled
                || this.xFaqSixExpander.IsEnabled
                || this.xFaqSevenExpander.IsEnabled
                || this.xFaqEightExpander.IsEnabled
                || this.xFaqNineExpander.IsEnabled;
            if (!anyEnabled)
                return;
            (this.BindingContext as FaqsPageViewModel)?.ExpanderTappedCommand.Execute(e.ExpanderHeader);
        }
    }
}
