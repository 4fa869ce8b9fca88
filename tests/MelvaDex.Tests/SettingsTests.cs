/*
 * Exercises the settings menu and what it leads to. Each test first logs in through
 * LogInToSettings or adds MX4001 without an account through AddHandAddedBooking. Results are
 * checked three ways: the screen text returned by Do, the server's Account and token records read
 * from the store, and the phone's action log of requests, dials and notifications. Several tests
 * revoke tokens or issue extra ones directly on the store, to see how the app reacts when the
 * server no longer accepts its login.
 */
using Xunit;

namespace MelvaDex.Tests;

/// <summary>
/// The settings menu and what it leads to (account switches, developer server, fingerprint unlock, log out,
/// delete account, booking housekeeping, FAQs, notifications), through the console against the server.
/// </summary>
public class SettingsTests
{
    private const string Alex = "alex.morgan@example.com";

    /// <summary>Logs in on LaunchPage's sign-in step (from Settings when bookings are shown) and opens Settings.</summary>
    private static string LogInToSettings(AppSession app, string user = Alex, string password = "Sunshine2027")
    {
        // Once a booking has been added the app opens on home, so the sign-in step is reached
        // through Settings rather than from LaunchPage directly.
        if (app.Screen.Contains("== MyBookingsHomePage"))
            app.Do("tap Settings", "tap Log in");
        app.Do("tap Log in", $"type xUsernameEntry {user}", $"type xPasswordEntry {password}", "tap Log in");
        // Stops the test early if the login did not land on home, before Settings is opened.
        Assert.Contains("== MyBookingsHomePage", app.Screen);
        return app.Do("tap Settings");
    }

    /// <summary>
    /// Reads the account straight from the server store. Single throws when the username is absent,
    /// so the delete test checks with DoesNotContain instead.
    /// </summary>
    private static MelvaDex.Server.Account Account(AppSession app, string user = Alex) =>
        app.Store.Accounts.Single(a => a.Username == user);

    /// <summary>The leisure passenger's booking, added without an account from LaunchPage's Next.</summary>
    private static void AddHandAddedBooking(AppSession app) =>
        app.Do("type xRefEntry MX4001", "type xFirstNameEntry Robin", "type xLastNameEntry Fox", "tap Next");

    [Fact]
    public void DeleteAllBookings_LoggedOut_GoesBackToLaunchPage()
    {
        using var app = new AppSession();
        // With no login, Settings offers Log in and not Log out.
        AddHandAddedBooking(app);

        var settings = app.Do("tap Settings");
        Assert.Contains("(Log in)", settings);
        Assert.DoesNotContain("(Log out)", settings);

        // With only hand-added bookings and no account, deleting them all leaves nothing to list.
        // The app returns to LaunchPage, and a restart starts there too.
        var screen = app.Do("tap Delete all bookings", "answer Yes");
        Assert.Contains("== LaunchPage", screen);
        Assert.Contains("== LaunchPage", app.Restart());
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void Faqs_ShowNineQuestions_WithOneAnswerOpenAtATime()
    {
        using var app = new AppSession();
        AddHandAddedBooking(app);

        var faqs = app.Do("tap Settings", "tap FAQs");
        // Each question line carries a " {" marker, so nine such lines means nine questions. The
        // first answer, whose text includes "tap Next.", starts out open.
        Assert.Equal(9, faqs.Split('\n').Count(l => l.Contains(" {")));
        Assert.Contains("tap Next.", faqs);

        // Opening the third question shows its answer and closes the first.
        var third = app.Do("tap #3");
        Assert.Contains("Cancelled bookings can be hidden in Settings.", third);
        Assert.DoesNotContain("tap Next.", third);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void NotificationsPage_OpensFromSettings()
    {
        using var app = new AppSession();
        AddHandAddedBooking(app);

        Assert.Contains("== NotificationsPage: Notifications ==", app.Do("tap Settings", "tap Notifications"));
        Assert.Contains("== SettingsPage", app.Do("back"));
    }

    [Fact]
    public void Help_OpensFromSettings_WithTheAppVersion()
    {
        using var app = new AppSession();
        AddHandAddedBooking(app);

        var help = app.Do("tap Settings", "tap Help");
        Assert.Contains("== HelpPage", help);
        // The help page must show the app assembly's version cut to its first three parts.
        Assert.Contains($"Version {typeof(MelvaDex.VelvaRex.App).Assembly.GetName().Version.ToString(3)}", help);
    }

    [Fact]
    public void Push_InTheForegroundIsAnAlert_InTheBackgroundANotification()
    {
        using var app = new AppSession();

        // With the app in the foreground, a push arrives as an alert showing its title and body.
        Assert.Contains("!! alert: Flight moved | Now 10:40 [OK]", app.Do("push Flight moved / Now 10:40"));

        // Sleep sends the app to the background, where the push becomes a phone notification and
        // no alert is waiting on resume.
        app.Do("answer OK", "sleep", "push Gate open / Gate 12");
        Assert.Contains("notification: Gate open / Gate 12", app.Phone.Actions);
        Assert.DoesNotContain("!! alert:", app.Do("resume"));
    }

    [Fact]
    public void HideCancelledBookings_IsSavedOnTheServer_AndTheHomeListFollows()
    {
        using var app = new AppSession();
        var settings = LogInToSettings(app, "chris.lee@example.com", "Bonjour2027");
        // This account's settings have no Developer section.
        Assert.DoesNotContain("Developer", settings);

        // The toggle is saved on the server account. Going back to home then hides the cancelled
        // MX3001.
        Assert.Contains("<Switch xHideCancelledBookingsSwitch: on>", app.Do("toggle xHideCancelledBookingsSwitch"));
        Assert.True(Account(app, "chris.lee@example.com").HideCancelledBookings);
        Assert.DoesNotContain("MX3001", app.Do("back"));
    }

    [Fact]
    public void HidePricing_IsSavedOnTheServer_BothWays()
    {
        using var app = new AppSession();
        LogInToSettings(app);

        // The pricing switch maps to the account's SuppressSharedData flag, and the flag is
        // checked after turning it both on and off.
        app.Do("toggle xHidePricingSwitch");
        Assert.True(Account(app).SuppressSharedData);
        Assert.Contains("<Switch xHidePricingSwitch: off>", app.Do("toggle xHidePricingSwitch"));
        Assert.False(Account(app).SuppressSharedData);
    }

    [Fact]
    public void MyAccountSwitch_ActsOnEachToggle_AndFlipsBackWithAlertWhenTheServerRefuses()
    {
        using var app = new AppSession();
        LogInToSettings(app);
        // The same switches sit on the My account page, and each toggle is saved at once.
        app.Do("tap My account", "toggle xHidePricingSwitch");
        Assert.True(Account(app).SuppressSharedData);

        // Every token is revoked, so the server refuses the next change. The loop answers each
        // alert that follows and gathers the phone actions reported along the way. The switch must
        // end up back off, with exactly one settings request sent and the flag unchanged.
        app.Store.Tokens.ForEach(t => t.Revoked = true);
        var screen = app.Do("toggle xHideCancelledBookingsSwitch");
        var sent = app.Phone.Actions;
        while (screen.Contains("!! alert:"))
        {
            screen = app.Do("answer OK");
            sent += app.Phone.Actions;
        }
        Assert.Contains("<Switch xHideCancelledBookingsSwitch: off>", screen);
        Assert.Single(sent.Split('\n'), l => l.Contains("settings/"));
        Assert.False(Account(app).HideCancelledBookings);
    }

    [Fact]
    public void DeveloperSwitch_OffCallsProduction_OnWithTheAltServerCallsThisMachine()
    {
        using var app = new AppSession();
        LogInToSettings(app);

        // After the first toggle, the booking refresh gets a connection-problem alert.
        app.Do("toggle xDevEnvironmentSwitch");
        Assert.Contains("!! alert: Connection problem", app.Do("tap Refresh booking list"));

        // Toggled back with the Alt server option on, the refresh succeeds and the phone logs a
        // successful booking list request.
        app.Do("answer OK", "tap Settings", "answer OK", "toggle xDevEnvironmentSwitch");
        Assert.Contains("<Radio Alt server: on>", app.Screen);
        Assert.Contains("!! alert: Bookings updated", app.Do("tap Refresh booking list"));
        Assert.Contains("GET /app/booking/list/ 200", app.Phone.Actions);
    }

    [Fact]
    public void Fingerprint_Enabled_RestartAsksForIt_AndSuccessOpensHome()
    {
        using var app = new AppSession();
        LogInToSettings(app);
        // Turning fingerprint login on asks for confirmation first. After Yes, a restart opens the
        // fingerprint page with its prompt, and success opens home.
        Assert.Contains("!! alert: Fingerprint login", app.Do("toggle xFingerprintSwitch"));
        app.Do("answer Yes");

        Assert.Contains("== FingerprintAuthPage", app.Restart());
        Assert.Contains("!! fingerprint prompt", app.Screen);
        Assert.Contains("== MyBookingsHomePage", app.Do("answer success"));
    }

    [Fact]
    public void Fingerprint_Failed_UnlocksWithThePasswordTheServerChecks_OrLogsOut()
    {
        using var app = new AppSession();
        LogInToSettings(app);
        app.Do("toggle xFingerprintSwitch", "answer Yes");
        app.Restart();

        // A failed fingerprint falls back to a password that the server checks. A wrong one gets
        // the server's message, and the right one opens home.
        app.Do("answer fail", "type xPasswordEntry Wrong2027");
        Assert.Contains("The password is not correct.", app.Do("tap Unlock"));
        Assert.Contains("== MyBookingsHomePage", app.Do("answer OK", "type xPasswordEntry Sunshine2027", "tap Unlock"));

        app.Restart();
        // Logging out from the fingerprint page revokes every token, so the next start is
        // LaunchPage.
        Assert.Contains("== LaunchPage", app.Do("answer fail", "tap Log out"));
        Assert.All(app.Store.Tokens, t => Assert.True(t.Revoked));
        Assert.Contains("== LaunchPage", app.Restart());
    }

    [Fact]
    public void Fingerprint_AfterAnAutomaticLogout_OffersLogIn()
    {
        using var app = new AppSession();
        LogInToSettings(app);
        app.Do("toggle xFingerprintSwitch", "answer Yes");
        // The tokens are revoked on the store before the restart, so the password unlock ends in
        // alerts. Once they are answered, the screen offers Log in, which leads to LaunchPage.
        app.Store.Tokens.ForEach(t => t.Revoked = true);
        app.Restart();

        var screen = app.Do("answer fail", "type xPasswordEntry Sunshine2027", "tap Unlock");
        while (screen.Contains("!! alert:"))
            screen = app.Do("answer OK");
        Assert.Contains("(Log in)", screen);
        Assert.Contains("== LaunchPage", app.Do("tap Log in"));
    }

    [Fact]
    public void LogOut_RevokesTheToken_KeepsHandAddedBookings_AndGoesBackHome()
    {
        using var app = new AppSession();
        // Home shows both the hand-added MX4001 and the account's bookings before logout.
        AddHandAddedBooking(app);
        LogInToSettings(app);

        Assert.Contains("!! alert: Log out", app.Do("tap Log out"));
        // Logging out drops the account's MX1001 but keeps the hand-added MX4001, so the app stays
        // on home.
        var home = app.Do("answer Yes");
        Assert.Contains("== MyBookingsHomePage", home);
        Assert.Contains("MX4001", home);
        Assert.DoesNotContain("MX1001", home);
        Assert.All(app.Store.Tokens, t => Assert.True(t.Revoked));
        Assert.Contains("(Log in)", app.Do("tap Settings"));
    }

    [Fact]
    public void LogOutEverywhere_RevokesEveryTokenOfTheAccount_AndWithNoBookingsLeftGoesToLaunchPage()
    {
        using var app = new AppSession();
        LogInToSettings(app);
        // Issues a second token for the account on the store. Log out everywhere must revoke it as
        // well, and with no bookings left the app goes to LaunchPage.
        var otherPhone = app.Store.Issue(Account(app));

        app.Do("tap Log out everywhere");
        Assert.Contains("== LaunchPage", app.Do("answer Yes"));
        Assert.True(otherPhone.Revoked);
        Assert.All(app.Store.Tokens, t => Assert.True(t.Revoked));
    }

    [Fact]
    public void DeleteAccount_WrongPasswordGetsTheServersMessage_RightOneDeletesTheAccount()
    {
        using var app = new AppSession();
        LogInToSettings(app);

        app.Do("tap Delete account", "tap image", "type xShowCurrentPasswordEntry Wrong2027");
        // A wrong password is refused with the server's message, and the account is kept.
        Assert.Contains("The password is not correct.", app.Do("tap Delete account"));

        app.Do("answer OK", "type xShowCurrentPasswordEntry Sunshine2027");
        // After OK, the right password deletes the account on the server and returns to
        // LaunchPage, where a restart also starts.
        Assert.Contains("== LaunchPage", app.Do("tap Delete account"));
        Assert.DoesNotContain(app.Store.Accounts, a => a.Username == Alex);
        Assert.Contains("== LaunchPage", app.Restart());
    }

    [Fact]
    public void RefreshBookingList_ReloadsFromTheServer_AndGoesBackHome()
    {
        using var app = new AppSession();
        LogInToSettings(app);

        // Refresh fetches the booking list, logged as a successful GET, and OK returns home.
        Assert.Contains("!! alert: Bookings updated", app.Do("tap Refresh booking list"));
        Assert.Contains("GET /app/booking/list/ 200", app.Phone.Actions);
        Assert.Contains("== MyBookingsHomePage", app.Do("answer OK"));
    }

    [Fact]
    public void DeleteHandAddedBookings_LoggedIn_EmptiesTheServersSet_AndKeepsAccountBookings()
    {
        using var app = new AppSession();
        AddHandAddedBooking(app);
        LogInToSettings(app);
        // Logging in after adding MX4001 puts it in the account's Added set on the server.
        Assert.NotEmpty(Account(app).Added);

        app.Do("tap Delete added bookings");
        var home = app.Do("answer Yes");
        // Deleting added bookings empties that set and removes MX4001 from home, while the
        // account's own MX1001 stays.
        Assert.Empty(Account(app).Added);
        Assert.DoesNotContain("MX4001", home);
        Assert.Contains("MX1001", home);
    }
}
