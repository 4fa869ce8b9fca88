/*
 * Covers the app's first screen and the booking lookup behind Next, checked against the seeded
 * server.
 */
using Xunit;

namespace MelvaDex.Tests;

/// <summary>The app starts on the device stand-in and finds a booking on LaunchPage against the server.</summary>
public class LaunchTests
{
    [Fact]
    public void FirstRun_ShowsLaunchPageWithBookingEntriesAndNext()
    {
        using var app = new AppSession();

        Assert.Contains("== LaunchPage", app.Screen);
        Assert.Contains("[Entry xRefEntry: ]", app.Screen);
        Assert.Contains("[Entry xFirstNameEntry: ]", app.Screen);
        Assert.Contains("[Entry xLastNameEntry: ]", app.Screen);
        Assert.Contains("(Next)", app.Screen);
        // Crashes lists what the app recorded as crashing, so an empty list means the first launch
        // recorded none.
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void Next_IdentifiesASeededBooking_AndShowsTheServersMessageForWrongNames()
    {
        using var app = new AppSession();

        // The right reference with a wrong last name gets the server's not-found message as an
        // alert.
        var wrong = app.Do("type xRefEntry MX1001", "type xFirstNameEntry Alex", "type xLastNameEntry Smith", "tap Next");
        Assert.Contains("!! alert:", wrong);
        Assert.Contains("No booking was found", wrong);

        // After OK only the last name is corrected. Success shows no alert, and the booking
        // entries are no longer on screen.
        var right = app.Do("answer OK", "type xLastNameEntry Morgan", "tap Next");
        Assert.DoesNotContain("!! alert:", right);
        Assert.DoesNotContain("[Entry xRefEntry:", right);
        Assert.Empty(app.Phone.Crashes);
    }
}
