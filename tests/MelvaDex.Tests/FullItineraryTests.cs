/*
 * Checks a booking's full itinerary and the product pages it opens, against the seeded server.
 * Bookings are reached in one of two ways: as a leisure passenger, where Next goes straight home,
 * or by skipping sign-in with View booking. Two open helpers cover these routes, and products are
 * then tapped by label or by #n. Several tests edit the seeded booking JSON before or after
 * opening, to steer what the server returns. The final theory builds the data template selector
 * directly, without a session, to check how a flight's transport type picks its template.
 */
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataTemplateSelectors;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using Xamarin.Forms;
using Xunit;

namespace MelvaDex.Tests;

/// <summary>The full itinerary of a booking on the home page and the product pages it opens, against the server.</summary>
public class FullItineraryTests
{
    /// <summary>
    /// Only fits a booking whose passenger goes straight home on Next, such as MX4001 or MX5001;
    /// View then opens the itinerary.
    /// </summary>
    private static string OpenLeisureItinerary(AppSession app, string reference, string first, string last)
    {
        return app.Do($"type xRefEntry {reference}", $"type xFirstNameEntry {first}", $"type xLastNameEntry {last}", "tap Next", "tap View");
    }

    [Fact]
    public void ViewItinerary_GroupsProductsByDay_HidesCancelling_AndWarnsWhenOutOfSync()
    {
        using var app = new AppSession();

        var screen = OpenLeisureItinerary(app, "MX5001", "Dana", "Hill");

        Assert.Contains("== MyFullItineraryDetailsPage: Rome ==", screen);
        // Finds where each day heading sits in the screen text. Requiring the first index to be
        // non-negative and the three to rise checks both presence and day order. A -1 from a
        // missing later heading breaks the ordering as well.
        var days = new[] { "Friday 10 September 2027", "Saturday 11 September 2027", "Monday 13 September 2027" }.Select(d => screen.IndexOf(d)).ToList();
        Assert.True(days[0] >= 0 && days[0] < days[1] && days[1] < days[2]);
        Assert.Contains("Albergo Trevi", screen);
        Assert.Contains("Room type: Double room", screen);
        Assert.Contains("Golf Club Parco de' Medici", screen);
        // The Vatican product must be hidden from the list. The being-changed banner is the
        // out-of-sync warning this booking is expected to carry.
        Assert.DoesNotContain("Vatican", screen);
        Assert.Contains("This booking is being changed", screen);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void ViewItinerary_OfASuspendedBooking_ShowsItsWarning()
    {
        using var app = new AppSession();

        var screen = OpenLeisureItinerary(app, "MX5002", "Dana", "Hill");

        // A suspended booking carries only the on-hold warning, not the being-changed one.
        Assert.Contains("This booking is on hold", screen);
        Assert.DoesNotContain("This booking is being changed", screen);
    }

    [Fact]
    public void UpdateNow_RefetchesTheBooking_AndShowsItUpToDate()
    {
        using var app = new AppSession();
        var opened = OpenLeisureItinerary(app, "MX4001", "Robin", "Fox");
        // The Last updated line is matched against the local clock's date, formatted as dd MMM
        // yyyy.
        Assert.Contains($"Last updated: {DateTime.Now:dd MMM yyyy}", opened);
        Assert.Contains("Board basis: Bed and breakfast", opened);

        // After a sleep and resume, the screen no longer claims to be up to date.
        var resumed = app.Do("sleep", "resume");
        Assert.DoesNotContain("Up to date", resumed);

        // Changes the board basis of the first day's hotel room in the server's copy after the app
        // has loaded it. Only a refetch through Update now can then show Half board.
        var room = app.Store.Bookings.Single(b => (string)b["shortRef"] == "MX4001")["itinerary"]!["Itinerary"]!["Day"]![0]!["HotelStart"]!["Room"]!;
        room["BoardBasis"] = "Half board";
        var updated = app.Do("tap Update now");
        Assert.Contains("Up to date", updated);
        Assert.Contains("Board basis: Half board", updated);
    }

    private static string OpenSkippedItinerary(AppSession app, string reference, string first, string last)
    {
        // Used for bookings whose traveller has an account. Next shows the sign-in step, View
        // booking skips it to home, and View opens the itinerary.
        return app.Do($"type xRefEntry {reference}", $"type xFirstNameEntry {first}", $"type xLastNameEntry {last}", "tap Next", "tap View booking", "tap View");
    }

    [Fact]
    public void FlightCheckIn_CopiesTheLocator_NotifiesAndOpensTheAirlinesSite()
    {
        using var app = new AppSession();
        OpenSkippedItinerary(app, "MX1001", "Alex", "Morgan");

        // #3 opens the check-in page of a flight whose airline locator is shown.
        var page = app.Do("tap #3");
        Assert.Contains("== FlightCheckInPage: Flight check-in ==", page);
        Assert.Contains("Iberia booking reference", page);
        Assert.Contains("QX7P2L", page);

        // Continue copies the locator to the clipboard, posts a notification and opens the
        // airline's site, whose address ends in the airline code. All three are read from the
        // phone's action log.
        app.Do("tap Continue");
        Assert.Contains("clipboard: QX7P2L", app.Phone.Actions);
        Assert.Contains("notification: Airline booking reference copied / QX7P2L", app.Phone.Actions);
        Assert.Matches(@"browser: https://\S+/IB", app.Phone.Actions);
        // Cancel returns to the itinerary.
        Assert.Contains("== MyFullItineraryDetailsPage", app.Do("tap Cancel"));
    }

    [Fact]
    public void FlightCheckIn_WithoutALocatorOrOnlineCheckIn_ShowsItsAlert()
    {
        using var app = new AppSession();
        OpenSkippedItinerary(app, "MX1001", "Alex", "Morgan");

        // A flight whose locator or check-in window is not ready yet gets the not-open alert in
        // place of the check-in page.
        var pending = app.Do("tap #6");
        Assert.Contains("!! alert: Online check-in | Online check-in is not open yet", pending);
        Assert.Contains("You can check in with Iberia once online check-in opens.", pending);

        // The first alert must be answered before the next tap. #22 is a flight with no online
        // check-in in the app, so its alert names the airline to contact, and the itinerary stays
        // underneath.
        var unavailable = app.Do("answer OK", "tap #22");
        Assert.Contains("!! alert: Check in | Please check in with British Airways", unavailable);
        Assert.Contains("Online check-in is not available in this app for this flight.", unavailable);
        Assert.Contains("== MyFullItineraryDetailsPage", unavailable);
    }

    [Fact]
    public void LoyaltyInfo_ListsTheLoyaltyCards()
    {
        using var app = new AppSession();
        OpenSkippedItinerary(app, "MX1001", "Alex", "Morgan");

        // The loyalty cards are listed in an alert, each as card number, a dash, then the
        // passenger's title and name.
        Assert.Contains("!! alert: Airline loyalty cards | IB12345678 - Mr Alex Morgan", app.Do("tap #4"));
    }

    [Fact]
    public void HotelDetails_ShowsStars_DialsTheHotel_OpensTheMap_AndTheCommentsModal()
    {
        using var app = new AppSession();
        OpenSkippedItinerary(app, "MX1001", "Alex", "Morgan");

        var hotel = app.Do("tap #12");
        Assert.Contains("== HotelDetailsPage: Hotel ==", hotel);
        // Stars are rendered as lines holding only an asterisk, so counting those lines gives the
        // hotel's rating, 5 here.
        Assert.Equal(5, hotel.Split('\n').Count(l => l.Trim() == "*"));
        Assert.Contains("Room type: Single room", hotel);

        // Tapping the telephone number dials it, and Map opens the hotel's map page in the
        // browser; both appear in the action log.
        app.Do("tap +34 952 603 000");
        Assert.Contains("dial: +34 952 603 000", app.Phone.Actions);
        app.Do("tap Map");
        Assert.Contains("browser: https://api.hotelmaps.example/app/map/hotel/555", app.Phone.Actions);

        // Itinerary notes opens as its own page, and Close returns to the hotel details.
        var notes = app.Do("tap Itinerary notes");
        Assert.Contains("== ItineraryNotesPage: Itinerary notes ==", notes);
        Assert.Contains("Interconnecting room requested.", notes);
        Assert.Contains("== HotelDetailsPage", app.Do("tap Close"));
    }

    [Fact]
    public void ItineraryNotes_WithBraces_ShowAsWritten()
    {
        using var app = new AppSession();
        // Writes notes containing braces and an HTML line break into the second room of the first
        // day's hotel. The notes page must show the braces literally, along with the text after
        // the break.
        var room = app.Store.Bookings.Single(b => (string)b["shortRef"] == "MX1001")["itinerary"]!["Itinerary"]!["Day"]![0]!["HotelStart"]!["Room"]![1]!;
        room["ItineraryNotes"] = "Cot needed {Ella}.<br />Late arrival.";
        OpenSkippedItinerary(app, "MX1001", "Alex", "Morgan");

        var notes = app.Do("tap #12", "tap Itinerary notes");
        Assert.Contains("Cot needed {Ella}.", notes);
        Assert.Contains("Late arrival.", notes);
    }

    [Fact]
    public void CarHireDetails_ShowsTheCar_AndItsNotes()
    {
        using var app = new AppSession();
        OpenSkippedItinerary(app, "MX1001", "Alex", "Morgan");

        // Car hire is tapped by its label and shows the pick-up place and supplier. Its notes open
        // and close like the hotel's.
        var car = app.Do("tap Car hire");
        Assert.Contains("== CarHireDetailsPage: Car hire ==", car);
        Assert.Contains("Pick-up: Malaga Maria Zambrano station", car);
        Assert.Contains("Sol Car Hire", car);

        Assert.Contains("Bring your driving licence and a credit card.", app.Do("tap Itinerary notes"));
        Assert.Contains("== CarHireDetailsPage", app.Do("tap Close"));
    }

    [Fact]
    public void TourItinerary_KeepsTheDayPickerAndTheDayListInStep()
    {
        using var app = new AppSession();
        OpenSkippedItinerary(app, "MX1002", "Alex", "Morgan");

        // MX1002 is a tour booking. Its page has a day picker and a day list that must follow each
        // other.
        var tour = app.Do("tap Tour");
        Assert.Contains("== FullTourItineraryPage: Escorted tour ==", tour);
        Assert.Contains("[Picker xTourDayPicker: Day 1: Sun 21 February]", tour);
        Assert.Contains("Welcome dinner by the river.", tour);

        // Choosing a day in the picker must show that day as a line of its own. The surrounding
        // newlines keep the picker's own bracketed text from matching.
        var picked = app.Do("type xTourDayPicker Day 5: Thu 25 February");
        Assert.Contains("\nDay 5: Thu 25 February\n", picked);

        // Tapping an entry in the list, here a place on day 3, moves the picker to that day.
        var listed = app.Do("tap Ayutthaya");
        Assert.Contains("[Picker xTourDayPicker: Day 3: Tue 23 February]", listed);

        // Day 0 comes before the tour starts, so tapping it leaves the picker on day 3.
        var beforeTheTour = app.Do("tap Day 0: Sat 20 February");
        Assert.Contains("[Picker xTourDayPicker: Day 3: Tue 23 February]", beforeTheTour);
    }

    [Fact]
    public void HotelDetails_WithoutATelephoneNumber_ShowsStarsAndTheNoNumberAlert()
    {
        using var app = new AppSession();
        OpenLeisureItinerary(app, "MX4001", "Robin", "Fox");

        // The MX4001 hotel has three stars, an address, no notes and no telephone number.
        var hotel = app.Do("tap Hotel");
        Assert.Contains("== HotelDetailsPage: Hotel ==", hotel);
        Assert.Equal(3, hotel.Split('\n').Count(l => l.Trim() == "*"));
        Assert.Contains("Rua de Sao Miguel 5, Lisbon", hotel);
        Assert.DoesNotContain("Itinerary notes", hotel);

        // Call hotel with no number shows an alert, and no dial action is logged.
        var alert = app.Do("tap Call hotel");
        Assert.Contains("!! alert: No phone number", alert);
        Assert.DoesNotContain("dial:", app.Phone.Actions);
    }

    [Theory]
    [InlineData("F", "Flight")]
    [InlineData("R", "Rail")]
    [InlineData("B", "Boat")]
    [InlineData(null, "FlightTransfer")]
    public void ProductTemplate_FollowsTheFlightInfoTransportType(string type, string template)
    {
        // Each template is a separate DataTemplate instance, so the chosen one can be identified
        // by reference with Assert.Same.
        var selector = new ItineraryProductListDataTemplateSelector
        {
            FlightDataTemplate = new DataTemplate(), RailDataTemplate = new DataTemplate(), BoatDataTemplate = new DataTemplate(),
            FlightTransferDataTemplate = new DataTemplate(), UnknownProductDataTemplate = new DataTemplate()
        };
        var templates = new Dictionary<string, DataTemplate>
        {
            ["Flight"] = selector.FlightDataTemplate, ["Rail"] = selector.RailDataTemplate, ["Boat"] = selector.BoatDataTemplate, ["FlightTransfer"] = selector.FlightTransferDataTemplate
        };

        // A FlightInfoViewModel is matched on its Type. F, R and B give flight, rail and boat, and
        // a null type gives the flight-transfer template.
        var chosen = selector.SelectTemplate(new FlightInfoViewModel(new FlightInfo { Type = type }), null);

        Assert.Same(templates[template], chosen);
        // An item that is not a product view model falls back to the unknown template. Here that
        // item is the type string itself, or another string when the type is null.
        Assert.Same(selector.UnknownProductDataTemplate, selector.SelectTemplate(type ?? "not a product", null));
    }
}
