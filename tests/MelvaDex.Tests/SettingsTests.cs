using Xunit;

namespace MelvaDex.Tests;

/// <summary>
/// The settings menu and what it leads to (account switches, developer server, fingerprint unlock, log out,
/// delete account, booking housekeeping, FAQs, notifications), through the console against the server.
/// </summary>
public class SettingsTests
{
    private const string Alex = "alex.morgan@example.com";

    /// <summary>The leisure passenger's booking, added without an account from LaunchPage's Next.</summary>
    private static void AddHandAddedBooking(AppSession app) =>
        app.Do("type xRefEntry MX4001", "type xFirstNameEntry Robin", "type xLastNameEntry Fox", "tap Next");

    [Fact]
    public void DeleteAllBookings_LoggedOut_GoesBackToLaunchPage()
    {
        using var app = new AppSession();
        AddHandAddedBooking(app);

        var settings = app.Do("tap Settings");
        Assert.Contains("(Log in)", settings);
        Assert.DoesNotContain("(Log out)", settings);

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
        Assert.Equal(9, faqs.Split('\n').Count(l => l.Contains(" {")));
        Assert.Contains("tap Next.", faqs);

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
    public void Push_InTheForegroundIsAnAlert_InTheBackgroundANotification()
    {
        using var app = new AppSession();

        Assert.Contains("!! alert: Flight moved | Now 10:40 [OK]", app.Do("push Flight moved / Now 10:40"));

        app.Do("answer OK", "sleep", "push Gate open / Gate 12");
        Assert.Contains("notification: Gate open / Gate 12", app.Phone.Actions);
        Assert.DoesNotContain("!! alert:", app.Do("resume"));
    }
}
