/*
 * Drives the app through scripted steps (typing, tapping, answering alerts, switching the network)
 * and checks the booking tools on the returned screen text, the server store's notes and outbox,
 * and the phone's action and crash logs. Each test starts from a fresh session through one of two
 * helpers: a full account login or a guest lookup by reference and name. Most tests end by
 * asserting that the phone recorded no crashes.
 */
using Xunit;

namespace MelvaDex.Tests;

/// <summary>
/// The booking tools against the server: weather, currency converter, my notes, things to do and
/// share booking, reached from home (MX1002, Bangkok, first in the carousel) and the itinerary.
/// </summary>
public class BookingToolsTests
{
    /// <summary>
    /// Enters booking MX1001 with the lead name, then signs in with the account credentials. The
    /// home-page assertion makes a failed login stop here rather than in a later step.
    /// </summary>
    private static AppSession LoggedIn()
    {
        var app = new AppSession();
        app.Do("type xRefEntry MX1001", "type xFirstNameEntry Alex", "type xLastNameEntry Morgan", "tap Next",
            "type xUsernameEntry alex.morgan@example.com", "type xPasswordEntry Sunshine2027", "tap Log in");
        Assert.Contains("== MyBookingsHomePage", app.Screen);
        return app;
    }

    /// <summary>
    /// Same lookup as LoggedIn but taps View booking instead of signing in. The reference and name
    /// are parameters, so bookings other than MX1001 can be reached this way.
    /// </summary>
    private static AppSession Guest(string reference, string first, string last)
    {
        var app = new AppSession();
        app.Do($"type xRefEntry {reference}", $"type xFirstNameEntry {first}", $"type xLastNameEntry {last}", "tap Next", "tap View booking");
        Assert.Contains("== MyBookingsHomePage", app.Screen);
        return app;
    }

    [Fact]
    public void Weather_FromHomeShowsTheBookingsLocations_FromATourDayThatDaysLocation()
    {
        using var app = LoggedIn();

        var booking = app.Do("tap Weather forecast");
        Assert.Contains("== MyWeatherForecastPage", booking);
        Assert.Contains("Rain: 20%", booking);
        Assert.Contains("Chiang Mai", booking);

        // Back returns to home before opening the itinerary. Bangkok must be missing here, so the
        // day view shows only that day's location and not the booking's full list.
        var day = app.Do("back", "tap View", "tap Tour", "tap Day 5: Thu", "tap Weather");
        Assert.Contains("Chiang Mai", day);
        Assert.Contains("Humidity: 50%", day);
        Assert.DoesNotContain("Bangkok", day);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void Currency_KeypadConvertsAtTheBookingsRates_SwapAndChangeRecompute()
    {
        using var app = LoggedIn();

        var typed = app.Do("tap Currency converter", "tap xDeleteBtn", "tap 2", "tap 0");
        // Stripping carriage returns lets the label-then-value check match whether the screen text
        // uses \r\n or \n line endings.
        Assert.Contains("Pound Sterling\n20\n", typed.Replace("\r", ""));
        // 882.0 / 20 gives 44.1 baht per pound.
        Assert.Contains("Thai Baht\n882.0\n", typed.Replace("\r", ""));

        // After the swap the same 20 is read as baht: 20 / 44.1 is about 0.4535, shown as 0.45.
        Assert.Contains("Pound Sterling\n0.45\n", app.Do("tap Swap currencies").Replace("\r", ""));

        Assert.Contains("!! action sheet: Convert to [US Dollar]", app.Do("tap Convert to"));
        Assert.Contains("US Dollar\n0.58\n", app.Do("answer US Dollar").Replace("\r", ""));
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void MyNotes_SaveReachesTheServer_OfflineSaveIsUploadedWhenBackOnline()
    {
        using var app = LoggedIn();

        app.Do("tap View", "tap My notes", "type xMyNotesEditor Bring the passports");
        var saved = app.Do("tap Save");
        Assert.Contains("Your notes have been saved.", saved);
        Assert.Contains("Last saved:", saved);
        // The note is read straight from the server store under its tuple key, so a saved message
        // alone does not pass the test.
        Assert.Equal("Bring the passports", app.Store.Notes[(1001, 7001002)].Content);

        var offline = app.Do("answer OK", "network off", "type xMyNotesEditor Pack sun cream", "tap Save");
        Assert.Contains("will be uploaded when you are back online", offline);
        // An offline save only queues the text, so the store still holds the first note.
        Assert.Equal("Bring the passports", app.Store.Notes[(1001, 7001002)].Content);

        // Turning the network back on uploads the queued note and shows the saved alert again.
        Assert.Contains("Your notes have been saved.", app.Do("answer OK", "network on"));
        Assert.Equal("Pack sun cream", app.Store.Notes[(1001, 7001002)].Content);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void ThingsToDo_FromHomeOpensTheWebPage_FromTravelAdviceListsTheServersOffersWithCallToBook()
    {
        using var app = LoggedIn();

        app.Do("tap Things to do");
        // From home, Things to do leaves the app, and the phone's action log records the browser
        // URL, which carries the GBP currency parameter.
        Assert.Contains("browser: https://www.flight-agency.example/flights/thailand/bangkok/thingstodo/", app.Phone.Actions);
        Assert.Contains("bcurr=GBP", app.Phone.Actions);

        var offers = app.Do("tap View", "tap Documents", "tap Things to do");
        Assert.Contains("== ThingsToDoPage", offers);
        Assert.Contains("Floating market", offers);
        Assert.Contains("45.00", offers);

        app.Do("tap Call to book");
        Assert.Contains("dial: 020 7000 0000", app.Phone.Actions);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void MyNotes_FromTravelAdviceSavesTheBookingsNotes()
    {
        using var app = LoggedIn();

        var notes = app.Do("tap View", "tap Documents", "tap My notes");
        Assert.Contains("== MyNotesPage", notes);

        app.Do("type xMyNotesEditor Book the boat", "tap Save");
        Assert.Equal("Book the boat", app.Store.Notes[(1001, 7001002)].Content);
    }

    [Fact]
    public void Currency_FromAHotelOpensTheConverterAtTheBookingsRate()
    {
        using var app = Guest("MX1001", "Alex", "Morgan");

        var rates = app.Do("tap View", "tap #12", "tap Currency");
        Assert.Contains("== CurrencyRatesPage", rates);
        Assert.Contains("Euro\n1.17\n", rates.Replace("\r", ""));
        Assert.Contains("== HotelDetailsPage", app.Do("back"));
    }

    [Fact]
    public void ShareBooking_SendsToTwoAddressesWithThePaymentSummary_RejectsAnInvalidAddress()
    {
        using var app = LoggedIn();

        // "friend@example" has no dot after the @, so it is rejected and nothing reaches the
        // outbox.
        var invalid = app.Do("tap Share", "type #1 friend@example", "tap Send itinerary");
        Assert.Contains("!! alert: Invalid email address", invalid);
        Assert.Empty(app.Store.Outbox);

        app.Do("answer OK", "type #1 friend@example.com", "tap Add another address", "type #3 pal@example.com",
            "toggle xIncludePaymentSummaryCheckBox");
        Assert.Contains("!! alert: Success | Your itinerary has been sent.", app.Do("tap Send itinerary"));
        Assert.Contains("outbox: to=friend@example.com itinerary for booking MX1002 to Bangkok (with price summary)", app.Store.Outbox);
        Assert.Contains("outbox: to=pal@example.com itinerary for booking MX1002 to Bangkok (with price summary)", app.Store.Outbox);
    }

    [Fact]
    public void AddingAnAddress_NeedsTheLastOneFilled_AndDeleteRemovesAnyRowButTheLast()
    {
        using var app = LoggedIn();

        Assert.Contains("!! alert: Email address required", app.Do("tap Share", "tap Add another address"));

        // With two rows present, tapping #2 removes the first address.
        var rows = app.Do("answer OK", "type #1 friend@example.com", "tap Add another address", "type #3 pal@example.com", "tap #2");
        Assert.DoesNotContain("friend@example.com", rows);
        // With one row left, the same tap leaves it in place, so the last row cannot be deleted.
        Assert.Contains("pal@example.com", app.Do("tap #2"));
    }

    [Fact]
    public void ABookingWithoutForecastOrSecondCurrency_AlertsAndGoesBack_AndAGuestHasNoPrivateNotes()
    {
        // MX4001 is the booking used for the no-forecast, single-currency and no-notes-editor
        // cases.
        using var app = Guest("MX4001", "Robin", "Fox");

        Assert.Contains("!! alert: Unavailable | There is no weather forecast for this booking.", app.Do("tap Weather forecast", "answer OK"));
        Assert.Contains("== MyBookingsHomePage", app.Do("answer OK"));

        Assert.Contains("needs at least two currencies", app.Do("tap Currency converter"));
        Assert.Contains("== MyBookingsHomePage", app.Do("answer OK"));

        var notes = app.Do("tap View", "tap My notes");
        Assert.Contains("== MyNotesPage", notes);
        // The guest still reaches the notes page, but no editor is shown.
        Assert.DoesNotContain("xMyNotesEditor", notes);
        Assert.Empty(app.Phone.Crashes);
    }
}
