/*
 * End-to-end tests of the bookings home page. Each test builds an AppSession and reaches the home
 * page through console commands. It then compares the printed screens, the phone's recorded
 * actions and the server Store. Two builders set up the usual starting points: one logged out with
 * two bookings, one logged in with an account's bookings plus one added by hand. ChangeOnServer
 * edits a Store booking in place, so that a later restart, refresh or resume has something new to
 * fetch. Most tests end by asserting Phone.Crashes is empty, so any recorded crash fails them even
 * when the screens match.
 */
using Xunit;

namespace MelvaDex.Tests;

/// <summary>
/// The bookings home against the server: the carousel, refresh, adding and deleting bookings, contact us,
/// help, and the app going to the background and back.
/// </summary>
public class BookingsHomeTests
{
    /// <summary>Logged out: MX4001 (a leisure passenger, added on Next), then MX2001 added from the home menu.</summary>
    private static AppSession TwoBookingsLoggedOut()
    {
        // The first booking is entered on the launch page and submitted with Next. The second goes
        // through the home menu's "Add a" and Submit, which leaves MX2001 selected.
        var app = new AppSession();
        app.Do("type xRefEntry MX4001", "type xFirstNameEntry Robin", "type xLastNameEntry Fox", "tap Next");
        app.Do("tap Add a", "type xRefEntry MX2001", "type xFirstNameEntry Sam", "type xLastNameEntry Taylor", "tap Submit");
        return app;
    }

    /// <summary>Logged in as Alex Morgan (MX1002, MX1001 on the account), then MX2001 added by hand from the home menu.</summary>
    private static AppSession LoggedInWithAHandAddedBooking()
    {
        var app = new AppSession();
        // Tapping Next with an account's booking leads to the login form. Logging in fills the
        // carousel with the account's bookings before MX2001 is added by hand.
        app.Do("type xRefEntry MX1001", "type xFirstNameEntry Alex", "type xLastNameEntry Morgan", "tap Next");
        app.Do("type xUsernameEntry alex.morgan@example.com", "type xPasswordEntry Sunshine2027", "tap Log in");
        app.Do("tap Add a", "type xRefEntry MX2001", "type xFirstNameEntry Sam", "type xLastNameEntry Taylor", "tap Submit");
        return app;
    }

    /// <summary>
    /// Store.Id gives the server-side id of the first booking node whose shortRef matches. First
    /// throws if the seed has no such booking.
    /// </summary>
    private static long ServerId(AppSession app, string shortRef) =>
        MelvaDex.Server.Store.Id(app.Store.Bookings.First(b => (string)b["shortRef"] == shortRef));

    /// <summary>
    /// The destination's current wall-clock time as HH:mm, found by its IANA zone id, to compare
    /// with what the home page prints.
    /// </summary>
    private static string LocalTime(string zone) =>
        TimeZoneInfo.ConvertTime(DateTime.Now, TimeZoneInfo.FindSystemTimeZoneById(zone)).ToString("HH:mm");

    /// <summary>Changes a booking on the server as its booking system would: a new destination, a newer status date.</summary>
    private static void ChangeOnServer(AppSession app, string shortRef, string destination)
    {
        // The node is edited in the live Store, so the next request sees the new destination.
        // lastStatusChanged is set to now in round-trip "o" format so that it counts as a newer
        // status date.
        var booking = app.Store.Bookings.First(b => (string)b["shortRef"] == shortRef);
        booking["destination"] = destination;
        booking["lastStatusChanged"] = DateTime.UtcNow.ToString("o");
    }

    [Fact]
    public void ViewBookings_AfterALogin_CarouselShowsAccountAndHandAddedBookings_ScrollButtonsMove_AndLocalTimeTicks()
    {
        using var app = LoggedInWithAHandAddedBooking();

        // Carriage returns are stripped so the expected blocks match whatever newline the console
        // prints. Each card shows its destination, reference and date on three lines, indented by
        // three spaces.
        var home = app.Screen.Replace("\r", "");
        Assert.Contains("== MyBookingsHomePage: My bookings ==", home);
        Assert.Contains("Bangkok\n   MX1002\n   Saturday 20 February 2027", home);
        Assert.Contains("Malaga\n   MX1001\n   Saturday 12 June 2027", home);
        Assert.Contains("Orlando\n   MX2001\n   Thursday 5 August 2027", home);
        var before = LocalTime("Asia/Bangkok");
        Assert.Contains(before, home);
        // The carousel starts on the hand-added booking at the end, offering (<) but not (>). Each
        // tap of < moves one card toward MX1002, and Contact confirms which reference is selected.
        // On the first card, (<) disappears.
        Assert.Contains("(<)", home);
        Assert.DoesNotContain("(>)", home);

        var middle = app.Do("tap <");
        Assert.Contains("(<)", middle);
        Assert.Contains("(>)", middle);
        Assert.Contains("booking reference MX1001", app.Do("tap Contact"));
        var first = app.Do("back", "tap <");
        Assert.DoesNotContain("(<)", first);
        Assert.Contains("booking reference MX1002", app.Do("tap Contact"));

        // LocalTimeService ticks once a minute: the destination's clock moves on with it.
        app.Do("back");
        // A 61-second wait guarantees that a minute boundary passes, so the HH:mm recorded before
        // cannot still be current. "look" reprints the screen without tapping anything.
        Thread.Sleep(TimeSpan.FromSeconds(61));
        var after = app.Do("look");
        Assert.DoesNotContain(before, after);
        // The shown time may be the current minute or the one before, since the page can be one
        // tick behind the test's clock; either passes.
        Assert.True(after.Contains(LocalTime("Asia/Bangkok")) || after.Contains(TimeZoneInfo.ConvertTime(DateTime.Now.AddMinutes(-1), TimeZoneInfo.FindSystemTimeZoneById("Asia/Bangkok")).ToString("HH:mm")));
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void Refresh_LoggedIn_TheListFetchedOnStartShowsTheServersChange_AndUpdateBookingFetchesDetails()
    {
        using var app = LoggedInWithAHandAddedBooking();
        ChangeOnServer(app, "MX1001", "Granada");

        // Restart relaunches on the same app-data folder. The list fetched on start differs from
        // the saved one, so the "Bookings updated" alert comes before the home page.
        var restarted = app.Restart();
        Assert.Contains("!! alert: Bookings updated | Your bookings have been updated.", restarted);
        Assert.Contains("Granada\n   MX1001", app.Do("answer OK").Replace("\r", ""));

        // "Update booking" fetches the selected booking's details. No alert means the fetch went
        // through, and the button's label prints on two lines.
        var updated = app.Do("tap Update");
        Assert.DoesNotContain("!! alert:", updated);
        Assert.Contains("(Update\nbooking)", updated.Replace("\r", ""));
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void AddBooking_SelectsIt_SameBookingAgainGoesBack_EmptyFieldAlerts_AndIsKeptAfterRestart()
    {
        using var app = TwoBookingsLoggedOut();
        // (<) shows that the last-added MX2001 is selected as the final card.
        Assert.Contains("(<)", app.Screen);
        Assert.Contains("booking reference MX2001", app.Do("tap Contact"));

        // Submitting the add form empty gives the "Missing details" alert, with the form's (Log
        // in) button still printed under it.
        var empty = app.Do("back", "tap Add a", "tap Submit");
        Assert.Contains("!! alert: Missing details | Please enter the booking reference, first name and last name.", empty);
        Assert.Contains("(Log in)", empty);

        // Adding MX4001 again returns home without a second copy: splitting on MX4001 gives 2
        // parts, so it occurs once. (>) shows that the selection moved back to the existing
        // earlier card.
        var again = app.Do("answer OK", "type xRefEntry MX4001", "type xFirstNameEntry Robin", "type xLastNameEntry Fox", "tap Submit");
        Assert.Contains("== MyBookingsHomePage", again);
        Assert.Contains("(>)", again);
        Assert.Equal(2, again.Split("MX4001").Length);

        // Both bookings were saved in the app-data folder, so they survive the restart.
        var restarted = app.Restart();
        Assert.Contains("MX4001", restarted);
        Assert.Contains("MX2001", restarted);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void DeleteBooking_LoggedOut_RemovesTheSelectedAfterConfirm_AndTheLastOneLeadsToLaunchPage()
    {
        using var app = TwoBookingsLoggedOut();

        // Answering No keeps MX2001. Yes removes only the selected booking, and the restart shows
        // that the removal was saved.
        var declined = app.Do("tap Delete booking", "answer No");
        Assert.Contains("MX2001", declined);

        var asked = app.Do("tap Delete booking");
        Assert.Contains("!! alert: Delete booking | Are you sure you want to delete this booking? [Yes] [No]", asked);
        var deleted = app.Do("answer Yes");
        Assert.DoesNotContain("MX2001", deleted);
        Assert.Contains("MX4001", deleted);
        Assert.DoesNotContain("MX2001", app.Restart());

        // Deleting the only booking left sends the app to LaunchPage, which it also starts on
        // after a restart.
        var last = app.Do("tap Delete booking", "answer Yes");
        Assert.Contains("== LaunchPage", last);
        Assert.Contains("== LaunchPage", app.Restart());
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void DeleteBooking_LoggedIn_TheHandAddedLeavesTheServersSet_AnAccountBookingCannotBeDeleted()
    {
        using var app = LoggedInWithAHandAddedBooking();
        // On the server, the hand-added booking's id is in the account's Added list, and deleting
        // the booking in the app removes the id from there.
        var alex = app.Store.AccountByUsername("alex.morgan@example.com");
        Assert.Contains(ServerId(app, "MX2001"), alex.Added);

        var deleted = app.Do("tap Delete booking", "answer Yes");
        Assert.DoesNotContain("MX2001", deleted);
        Assert.DoesNotContain(ServerId(app, "MX2001"), alex.Added);

        // With an account booking selected, "Delete booking" shows no confirmation, and MX1001 and
        // MX1002 both stay.
        var account = app.Do("tap Delete booking");
        Assert.DoesNotContain("!! alert:", account);
        Assert.Contains("MX1001", account);
        Assert.Contains("MX1002", account);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void ContactUs_ShowsTheBookingsTravelManagers_AndCallsOrEmailsThem()
    {
        using var app = TwoBookingsLoggedOut();

        // Contact shows the travel managers for the selected booking MX2001. Each tapped number
        // reaches PhoneDialer, and each mail address reaches Email. Their console lines are
        // checked in Phone.Actions, and the mail subject ends with the booking reference.
        var contact = app.Do("tap Contact");
        Assert.Contains("== DiallerContactPage", contact);
        Assert.Contains("Priya and Tom are your travel managers.", contact);
        Assert.Contains("24-hour emergency line", contact);

        app.Do("tap 020 7000 0000");
        Assert.Contains("dial: 020 7000 0000", app.Phone.Actions);
        app.Do("tap 07700 900 123");
        Assert.Contains("dial: 07700 900 123", app.Phone.Actions);
        app.Do("tap travel@melvadex.example");
        Assert.Matches("email: travel@melvadex.example / .* - Booking Reference MX2001", app.Phone.Actions);

        Assert.Contains("== MyBookingsHomePage", app.Do("tap Cancel"));
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void HelpPage_ShowsTheAppVersion()
    {
        using var app = new AppSession("--start", "HelpPage");

        Assert.Contains("== HelpPage ==\nHelp\n", app.Screen.Replace("\r", ""));
        Assert.Contains($"Version {typeof(MelvaDex.VelvaRex.App).Assembly.GetName().Version.ToString(3)}", app.Screen);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void SleepAndResume_ReachTheHomeViewModel_WhichRefreshesOnResume()
    {
        using var app = TwoBookingsLoggedOut();

        // While the app sleeps, a server change is made. On resume, the home view model's refresh
        // shows it with no "Bookings updated" alert, unlike the restart case.
        Assert.Contains("(the app is in the background: resume)", app.Do("sleep"));
        ChangeOnServer(app, "MX4001", "Porto");
        var resumed = app.Do("resume");
        Assert.Contains("Porto", resumed);
        Assert.DoesNotContain("!! alert:", resumed);
        Assert.Empty(app.Phone.Crashes);
    }
}
