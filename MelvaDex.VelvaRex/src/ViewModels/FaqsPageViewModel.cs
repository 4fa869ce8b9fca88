/*
 * Sends an analytics event each time one of the nine FAQ entries on the FAQ page is expanded.
 * ExpanderTappedCommand receives a header string, and ExecuteExpanderTappedCommand matches it
 * against the localized header resources. On a match it sends the event named for that entry,
 * tagged with the current booking reference and login id from Settings. Initialize only sets the
 * localized page title before deferring to the base class.
 */
using System.Collections.Generic;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace MelvaDex.VelvaRex.ViewModels
{
    public class FaqsPageViewModel : ViewModelBase
    {
        private const string Tag = "FaqsPageViewModel - ";

        // Event Logger Tags
        private const string FaqsPageEventTag = "FaqsPage: ";
        /// <summary>
        /// Each event name is the shared prefix plus a fixed phrase, so FaqThreeExpanderTapped is
        /// "FaqsPage: FAQ three expander tapped"; these compile-time constants are the names sent
        /// to Analytics.TrackEvent.
        /// </summary>
        private const string FaqOneExpanderTapped = FaqsPageEventTag + "FAQ one expander tapped";
        private const string FaqTwoExpanderTapped = FaqsPageEventTag + "FAQ two expander tapped";
        private const string FaqThreeExpanderTapped = FaqsPageEventTag + "FAQ three expander tapped";
        private const string FaqFourExpanderTapped = FaqsPageEventTag + "FAQ four expander tapped";
        private const string FaqFiveExpanderTapped = FaqsPageEventTag + "FAQ five expander tapped";
        private const string FaqSixExpanderTapped = FaqsPageEventTag + "FAQ six expander tapped";
        private const string FaqSevenExpanderTapped = FaqsPageEventTag + "FAQ seven expander tapped";
        private const string FaqEightExpanderTapped = FaqsPageEventTag + "FAQ eight expander tapped";
        private const string FaqNineExpanderTapped = FaqsPageEventTag + "FAQ nine expander tapped";

        private readonly INavigationService m_navigationService;
        private readonly IPageDialogService m_pageDialogService;

        private DelegateCommand<string> m_expanderTappedCommand;

        /// <summary>
        /// Both services are handed to the base class and also kept in this class's own fields.
        /// </summary>
        public FaqsPageViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
            m_navigationService = navigationService;
            m_pageDialogService = dialogService;
        }

        #region Navigation

        public override void Initialize(INavigationParameters parameters)
        {
            // The localized title is assigned before the base Initialize is called.
            Title = AppResources.FaqTitlePage;
            
            base.Initialize(parameters);
        }
        
        #endregion
        
        #region Commands
        
        /// <summary>
        /// Created lazily on first read and then cached, so every binding gets the same command
        /// instance.
        /// </summary>
        public DelegateCommand<string> ExpanderTappedCommand => m_expanderTappedCommand ?? (m_expanderTappedCommand = new DelegateCommand<string>(ExecuteExpanderTappedCommand, CanExecuteExpanderTappedCommand));

        private bool CanExecuteExpanderTappedCommand(string parameter)
        {
            // Always executable; no state disables tapping.
            return true;
        }
        
        private void ExecuteExpanderTappedCommand(string parameter)
        {
            // A null or empty parameter logs nothing.
            if (!string.IsNullOrEmpty(parameter))
            {
                // Matching is exact, case-sensitive equality with the localized resource, so the
                // parameter must be the header text in the current language. Branches are tested
                // in order and each returns after logging, so at most one event is sent per tap;
                // if two headers had the same text, the earlier one would win.
                if (parameter == AppResources.FaqOneExpanderHeaderExpander)
                {
                    // Both values are read from Settings at tap time, so the event carries
                    // whatever booking reference and login id are current at that moment.
                    Analytics.TrackEvent(FaqOneExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                if (parameter == AppResources.FaqTwoExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqTwoExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                if (parameter == AppResources.FaqThreeExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqThreeExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                if (parameter == AppResources.FaqFourExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqFourExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                if (parameter == AppResources.FaqFiveExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqFiveExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                if (parameter == AppResources.FaqSixExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqSixExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                if (parameter == AppResources.FaqSevenExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqSevenExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                if (parameter == AppResources.FaqEightExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqEightExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                    return;
                }

                // Last check, so no return is needed; text matching none of the nine headers falls
                // through and logs nothing.
                if (parameter == AppResources.FaqNineExpanderHeaderExpander)
                {
                    Analytics.TrackEvent(FaqNineExpanderTapped, new Dictionary<string, string>
                    {
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });
                }
            }
        }
        #endregion
    }
}
