/*
 * Loads, shows and saves a booking's private notes by reconciling three copies: the server copy,
 * the notes object held on the booking passed in by navigation, and that booking inside the cached
 * "bookings" list. Initialize takes the booking and calls GetPrivateNotesAsync, which picks the
 * server or the local copy by timestamp. The Save command writes through SavePrivateNotesAsync
 * when the server is reachable; otherwise SaveOfflinePrivateNotesToCacheAsync flags an
 * offline-only copy. While the page is shown, OnConnectivityChanged syncs that offline copy once
 * internet returns. IsBusy is shared by all these paths: it disables Save and stops the
 * connectivity sync from starting while another load or save runs.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using MelvaDex.CommonCode.Exceptions;
using MelvaDex.CommonCode.Helpers;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataServices;
using MelvaDex.VelvaRex.Resources;
using Microsoft.AppCenter.Analytics;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;

namespace MelvaDex.VelvaRex.ViewModels.MyBookingDetails
{
    public class MyNotesPageViewModel : ViewModelBase
    {
        #region Constants

        private const string Tag = "MyNotesPageViewModel - ";
        private const string MyNotesPageEventTag = "MyNotesPage: ";
        private const string SaveButtonTapped = "MyNotesPage: Save button tapped";

        #endregion

        #region Fields

        private readonly IStatusDataService m_statusDataService;
        private readonly IPageDialogService m_dialogService;
        private readonly IIdentityDataService m_identityDataService;
        private readonly INotesAndRemindersDataService m_notesAndRemindersDataService;
        private readonly IBookingDataService m_bookingDataService;

        /// <summary>
        /// Booking received through the "booking" navigation parameter. Its PrivateNotes property
        /// is the local copy that every load, save and cache method reads or replaces, so changes
        /// land on this same instance.
        /// </summary>
        private Booking m_myBooking;
        /// <summary>
        /// Set only by the Save command, so success or failure analytics are logged for user saves
        /// and not for automatic syncs. Each path that consumes it clears it, which means at most
        /// one outcome event per tap.
        /// </summary>
        private bool m_userSaveNotesTriggered;

        private string m_myNotes;
        private DateTime m_lastSaved;
        /// <summary>
        /// Starts true so the notes area stays available until Initialize finds the booking is not
        /// an account booking or the user is logged out.
        /// </summary>
        private bool m_isPrivateNotesAvailable = true;

        #endregion

        #region Constructor

        public MyNotesPageViewModel(IStatusDataService statusDataService, INavigationService navigationService,
            IPageDialogService dialogService, IIdentityDataService identityDataService,
            INotesAndRemindersDataService notesAndRemindersDataService, IBookingDataService bookingDataService) :
            base(navigationService, dialogService)
        {
            m_statusDataService = statusDataService;
            m_dialogService = dialogService;
            m_identityDataService = identityDataService;
            m_notesAndRemindersDataService = notesAndRemindersDataService;
            m_bookingDataService = bookingDataService;
        }

        #endregion

        #region Properties

        public string MyNotes
        {
            get => m_myNotes;
            set => SetProperty(ref m_myNotes, value);
        }

        public bool IsPrivateNotesAvailable
        {
            get => m_isPrivateNotesAvailable;
            set => SetProperty(ref m_isPrivateNotesAvailable, value);
        }

        public DateTime LastSaved
        {
            get => m_lastSaved;
            set => SetProperty(ref m_lastSaved, value);
        }

        #endregion

        #region Navigation Overrides

        public override async void Initialize(INavigationParameters parameters)
        {
            Title = AppResources.MyNotesTitlePage;

            // Without a "booking" parameter nothing is loaded and m_myBooking stays null.
            if (parameters.ContainsKey("booking"))
            {
                // Busy during the load keeps Save disabled and stops OnConnectivityChanged from
                // syncing over notes that are still loading.
                IsBusy = true;

                m_myBooking = (Booking) parameters["booking"];

                // Private notes are only offered for account bookings of a logged-in user; any
                // other case hides them instead of loading.
                if (Settings.IsLoggedIn && m_myBooking.IsAccountBooking)
                {
                    // The null-conditional comparison is false for a null booking, so only a
                    // positive Id reaches the server lookup.
                    if (m_myBooking?.Id > 0)
                    {
                        try
                        {
                            // Exceptions other than the auth failure handled inside
                            // GetPrivateNotesAsync surface here and are swallowed, so the page
                            // stays usable.
                            await GetPrivateNotesAsync(m_myBooking.Id.ToString());
                        }
                        catch (Exception)
                        {
                            //Notes could not be loaded; the page keeps what it shows so far
                        }
                    }
                }
                else
                {
                    IsPrivateNotesAvailable = false;
                }

                IsBusy = false;
            }

            base.Initialize(parameters);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Subscribed on arrival and removed in OnNavigatedFrom, so the sync handler only runs
            // while this page is the current one.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;

            base.OnNavigatedTo(parameters);
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;

            base.OnNavigatedFrom(parameters);
        }

        #endregion

        #region Save Command

        private DelegateCommand m_SaveCommand;
        /// <summary>
        /// ObservesProperty re-evaluates CanExecuteSaveCommand whenever IsBusy changes, so the
        /// button greys out during any load or save in this view model.
        /// </summary>
        public DelegateCommand SaveCommand =>
            m_SaveCommand ?? (m_SaveCommand = new DelegateCommand(ExecuteSaveCommand, CanExecuteSaveCommand).ObservesProperty(() => IsBusy));

        private bool CanExecuteSaveCommand()
        {
            return !IsBusy;
        }

        private async void ExecuteSaveCommand()
        {
            var clientSideValidationPassed = await ValidateNotesAsync();

            if (!clientSideValidationPassed)
            {
                Analytics.TrackEvent(SaveButtonTapped,
                    new Dictionary<string, string>
                    {
                        {"Status", "Client side validation failed"},
                        {"BookingRef", Settings.CurrentContactShortBookingRef},
                        {"LoginId", Settings.LoginId.ToString()}
                    });

                return;
            }

            Analytics.TrackEvent(SaveButtonTapped,
                new Dictionary<string, string>
                {
                    {"Status", "Client side validation passed"},
                    {"BookingRef", Settings.CurrentContactShortBookingRef},
                    {"LoginId", Settings.LoginId.ToString()}
                });

            // Setting IsBusy here disables the button, so a second tap cannot start a parallel
            // save.
            IsBusy = true;

            // Online saving needs both device internet access and a reachable database; if either
            // check fails, control falls through to the offline path below.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    // Marks this save as user-initiated so SavePrivateNotesAsync logs its outcome
                    // under the Save button event.
                    m_userSaveNotesTriggered = true;

                    try
                    {
                        await SavePrivateNotesAsync(MyNotes);
                    }
                    catch (Exception)
                    {
                        // Cleared after a thrown save so a later automatic sync is not reported as
                        // this tap's outcome.
                        m_userSaveNotesTriggered = false;

                        await m_dialogService.DisplayAlertAsync(AppResources.SaveNotesErrorStatusTitleAlert,
                            AppResources.PleaseTryAgainMessageAlert, AppResources.CancelBtnAlert);
                    }

                    IsBusy = false;

                    return;
                }
            }

            // The user is told the notes were kept offline before they are stored, and the local
            // timestamp DateTime.Now becomes the offline save time.
            await m_dialogService.DisplayAlertAsync(AppResources.SaveNotesStatusTitleAlert,
                AppResources.SaveNotesOfflineStatusMessageAlert, AppResources.CancelBtnAlert);

            await SaveOfflinePrivateNotesToCacheAsync(MyNotes, DateTime.Now);

            IsBusy = false;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The server copy is fetched only when internet access and the database check both pass.
        /// Otherwise the notes held on the booking are shown. When both copies exist and the local
        /// one is flagged offline-only, the newer one wins.
        /// </summary>
        private async Task GetPrivateNotesAsync(string bookingNodeId)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await m_statusDataService.IsDatabaseReachableAsync(false))
                {
                    PrivateNotes notes = null;

                    try
                    {
                        notes = await m_notesAndRemindersDataService.GetNotes(bookingNodeId);
                    }
                    catch (ServiceAuthenticationException saex)
                    {
                        // An authentication failure gets one retry after a token refresh. If the
                        // refresh fails, notes stays null and the cached copy is shown instead.
                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            notes = await m_notesAndRemindersDataService.GetNotes(bookingNodeId);
                        }
                    }

                    if (notes != null)
                    {
                        //Notes were saved online. User could have subsequently
                        //saved notes offline after this (because downtime or similar).
                        //When user comes back online, notes for the same booking would have
                        //been saved online more than one-time (or at least /tried to be
                        //saved online multiple times).
                        //In such cases, we will display the most recently saved note.
                        if (m_myBooking?.PrivateNotes != null && m_myBooking.PrivateNotes.IsSavedOfflineOnly)
                        {
                            // Example: offline save at 10:00 and a server stamp of 10:05 shows and
                            // caches the server copy. A server stamp that is equal, earlier or
                            // missing makes the lifted comparison false, so the offline text wins.
                            if (m_myBooking.PrivateNotes.LastSavedOffline < notes.LastSaved)
                            {
                                MyNotes = notes.Content;

                                if (notes.LastSaved.HasValue)
                                {
                                    LastSaved = notes.LastSaved.Value;
                                }

                                //Cache the latest online copy of notes
                                await SaveOnlinePrivateNotesToCacheAsync(notes);
                            }
                            else
                            {
                                // The local offline copy is newer or the server has no stamp, so
                                // it is displayed and then pushed to the server.
                                MyNotes = m_myBooking.PrivateNotes.Content;

                                if (m_myBooking.PrivateNotes.LastSaved.HasValue)
                                {
                                    LastSaved = m_myBooking.PrivateNotes.LastSaved.Value;
                                }

                                //This routine will also eventually cache the online
                                //copy of notes
                                await SavePrivateNotesAsync(m_myBooking.PrivateNotes.Content);
                            }
                        }
                        else
                        {
                            MyNotes = notes.Content;

                            if (notes.LastSaved.HasValue)
                            {
                                LastSaved = notes.LastSaved.Value;
                            }

                            //Cache the online copy of notes
                            await SaveOnlinePrivateNotesToCacheAsync(notes);
                        }
                    }
                    else if (m_myBooking?.PrivateNotes != null)
                    {
                        //Display cached notes
                        MyNotes = m_myBooking.PrivateNotes.Content;
                        if (m_myBooking.PrivateNotes.LastSaved.HasValue)
                        {
                            LastSaved = m_myBooking.PrivateNotes.LastSaved.Value;
                        }
                    }

                    return;
                }
            }

            // The fallback when there is no internet or no reachable database is the notes already
            // on the booking, which may be an offline-only copy.
            if (m_myBooking?.PrivateNotes != null)
            {
                //Display cached notes
                MyNotes = m_myBooking.PrivateNotes.Content;
                if (m_myBooking.PrivateNotes.LastSaved.HasValue)
                {
                    LastSaved = m_myBooking.PrivateNotes.LastSaved.Value;
                }
            }
        }

        private async Task<bool> ValidateNotesAsync()
        {
            return await Task.FromResult(true);
        }

        private async Task SaveOfflinePrivateNotesToCacheAsync(string myNotes, DateTime timeStamp)
        {
            // A new object replaces any previous notes and is flagged offline-only with its own
            // timestamp. This in-memory flag is what OnConnectivityChanged later looks for, even
            // if the cache write below fails.
            m_myBooking.PrivateNotes = new PrivateNotes {Content = myNotes, IsSavedOfflineOnly = true, LastSavedOffline = timeStamp};
            LastSaved = timeStamp;

            try
            {
                // Akavache's GetObject raises KeyNotFoundException when the "bookings" key is
                // absent. In that case, or when this booking is not in the list, the cache is left
                // unchanged.
                var myBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings")
                    .ToTask();

                //Update this booking in the list
                if (myBookings != null && myBookings.Contains(m_myBooking))
                {
                    //Replace the item with updated information
                    myBookings.Remove(m_myBooking);
                    // Remove then Add replaces the entry that compares equal to this booking with
                    // the updated instance before the whole list is written back under the same
                    // key.
                    myBookings.Add(m_myBooking);

                    //Save this information in the cache
                    await BlobCache.UserAccount.InsertObject("bookings", myBookings).ToTask();
                }
            }
            catch (KeyNotFoundException)
            {
                //We don't need to do anything here to the cache - as we will already
                //save the offline notes in memory
            }
            catch (Exception)
            {
                //No content in cache
            }
        }

        /// <summary>
        /// Caches server notes only if they are newer than the cached copy of this booking, so an
        /// offline save in the cache is not overwritten by an older server copy.
        /// </summary>
        private async Task SaveOnlinePrivateNotesToCacheAsync(PrivateNotes onlineNotes)
        {
            try
            {
                var myBookings = await BlobCache.UserAccount.GetObject<IList<Booking>>("bookings").ToTask();

                //Update this booking in the list
                if (myBookings != null && myBookings.Contains(m_myBooking))
                {
                    // The cached entry is overwritten when it has no notes, has no online stamp
                    // while the server has one, or has an online or offline stamp earlier than the
                    // server's. Example: cached offline 10:00, server 10:05, so the cache is
                    // replaced. With a cached offline stamp of 10:10, all the checks fail and the
                    // cache is kept.
                    var myBookingFromCache = await m_bookingDataService.FindBookingInListAsync(myBookings, m_myBooking);

                    //There is a potential for the user notes to be saved offline in
                    //this app session but fail to be cached afterwards (on exit), this
                    //could mean that the contents in memory could be newer
                    //than what is in cache. We compare two timestamp so that we cache notes that are
                    //more recently saved (either online or offline).
                    if (myBookingFromCache?.PrivateNotes == null ||
                        (myBookingFromCache?.PrivateNotes?.LastSaved == null && onlineNotes?.LastSaved != null) ||
                        myBookingFromCache?.PrivateNotes?.LastSaved < onlineNotes.LastSaved ||
                        myBookingFromCache?.PrivateNotes?.LastSavedOffline < onlineNotes.LastSaved)
                    {
                        //Replace the item with updated information for this booking
                        m_myBooking.PrivateNotes = onlineNotes;
                        // The in-memory booking now holds the server notes, and it replaces its
                        // cached entry.
                        myBookings.Remove(m_myBooking);
                        myBookings.Add(m_myBooking);

                        //Save this information in the cache
                        await BlobCache.UserAccount.InsertObject("bookings", myBookings).ToTask();
                    }
                }
            }
            catch (KeyNotFoundException knfe)
            {
                //Cache doesn't exist or this booking doesn't exist in the cache
                //We have nothing to do here
            }
            catch (Exception e)
            {
                //No content in cache
            }
        }

        /// <summary>
        /// Sends the given text for the current booking, retrying once after a token refresh on an
        /// authentication failure. It reports the result by alert in every case, and to analytics
        /// only for user-initiated saves. Exceptions other than the auth failure, including one
        /// from the retry, propagate to the caller.
        /// </summary>
        private async Task SavePrivateNotesAsync(string notes)
        {
            bool status = false;

            try
            {
                status = await m_notesAndRemindersDataService.SaveNotes(m_myBooking, notes, true);
            }
            catch (ServiceAuthenticationException saex)
            {
                // If the token refresh fails, status stays false and the failure branch below
                // runs.
                if (await m_identityDataService.RefreshTokenAsync())
                {
                    status = await m_notesAndRemindersDataService.SaveNotes(m_myBooking, notes, true);
                }
            }

            if (status)
            {
                // The displayed stamp is read from the booking's notes object after SaveNotes
                // returns, so it reflects whatever that object holds at that point.
                if (m_myBooking.PrivateNotes.LastSaved.HasValue)
                {
                    LastSaved = m_myBooking.PrivateNotes.LastSaved.Value;
                }

                // The flag is cleared right after it is used, so only one success event is logged
                // per tap.
                if (m_userSaveNotesTriggered)
                {
                    m_userSaveNotesTriggered = false;

                    Analytics.TrackEvent(SaveButtonTapped,
                        new Dictionary<string, string>
                        {
                            {"Status", "Success - Notes for booking saved"},
                            {"BookingRef", Settings.CurrentContactShortBookingRef},
                            {"LoginId", Settings.LoginId.ToString()}
                        });
                }

                // The success alert is also shown for automatic syncs started from loading or
                // reconnecting.
                await m_dialogService.DisplayAlertAsync(AppResources.SaveNotesStatusTitleAlert,
                    AppResources.SaveNotesSuccessStatusMessageAlert, AppResources.CancelBtnAlert);
            }
            else
            {
                // Automatic syncs that fail show the same error alert but log no analytics.
                if (m_userSaveNotesTriggered)
                {
                    m_userSaveNotesTriggered = false;

                    Analytics.TrackEvent(SaveButtonTapped,
                        new Dictionary<string, string>
                        {
                            {"Status", "Failed - Notes for booking not saved"},
                            {"BookingRef", Settings.CurrentContactShortBookingRef},
                            {"LoginId", Settings.LoginId.ToString()}
                        });
                }

                await m_dialogService.DisplayAlertAsync(AppResources.SaveNotesErrorStatusTitleAlert,
                    AppResources.PleaseTryAgainMessageAlert, AppResources.CancelBtnAlert);
            }
        }

        /// <summary>
        /// Only reacts to a change that brings internet access, and only when an offline-only copy
        /// exists and no other load or save is running. On a reconnect it compares that copy with
        /// the server copy and keeps the newer one.
        /// </summary>
        private async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.NetworkAccess == NetworkAccess.Internet)
            {
                if (m_myBooking?.PrivateNotes != null && m_myBooking.PrivateNotes.IsSavedOfflineOnly && !IsBusy)
                {
                    // Busy here blocks overlapping syncs from repeated connectivity events and
                    // disables Save during the sync.
                    IsBusy = true;

                    PrivateNotes notes = null;

                    try
                    {
                        // Unlike the other paths, no database reachability check is made.
                        // Exceptions other than the auth failure are caught below, which keeps the
                        // offline copy flagged.
                        notes = await m_notesAndRemindersDataService.GetNotes(m_myBooking.Id.ToString());
                    }
                    catch (ServiceAuthenticationException saex)
                    {
                        if (await m_identityDataService.RefreshTokenAsync())
                        {
                            notes = await m_notesAndRemindersDataService.GetNotes(m_myBooking.Id.ToString());
                        }
                    }
                    catch (Exception)
                    {
                        //The offline copy stays marked for a later sync
                        IsBusy = false;
                        return;
                    }

                    if (notes != null)
                    {
                        //Notes were saved offline in current app session at a certain
                        //time.
                        //Notes may have been saved online from a previous session.
                        //In such cases, we will display the most recently saved note.
                        if (m_myBooking.PrivateNotes.LastSavedOffline < notes.LastSaved)
                        {
                            // The server copy is newer, so it replaces the displayed text and is
                            // written to the cache.
                            MyNotes = notes.Content;

                            if (notes.LastSaved.HasValue)
                            {
                                LastSaved = notes.LastSaved.Value;
                            }

                            //Cache the latest online copy of notes
                            await SaveOnlinePrivateNotesToCacheAsync(notes);
                        }
                        else
                        {
                            // The offline copy is at least as new, or the server has no stamp, so
                            // the offline text is pushed online. If the server returned no notes
                            // at all, neither branch runs and the copy stays flagged.
                            await SavePrivateNotesAsync(m_myBooking.PrivateNotes.Content);
                        }
                    }

                    // IsBusy is not reset if the retried GetNotes or a save throws an exception other
                    // than an auth failure. In that case the Save button stays disabled.
                    IsBusy = false;
                }
            }
        }

        #endregion
    }
}
