using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.DataTemplateSelectors;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;
using Xamarin.Forms;
using Xunit;

namespace MelvaDex.Tests;

/// <summary>The full itinerary of a booking on the home page and the product pages it opens, against the server.</summary>
public class FullItineraryTests
{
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
        var days = new[] { "Friday 10 September 2027", "Saturday 11 September 2027", "Monday 13 September 2027" }.Select(d => screen.IndexOf(d)).ToList();
        Assert.True(days[0] >= 0 && days[0] < days[1] && days[1] < days[2]);
        Assert.Contains("Albergo Trevi", screen);
        Assert.Contains("Room type: Double room", screen);
        Assert.Contains("Golf Club Parco de' Medici", screen);
        Assert.DoesNotContain("Vatican", screen);
        Assert.Contains("This booking is being changed", screen);
        Assert.Empty(app.Phone.Crashes);
    }

    [Fact]
    public void ViewItinerary_OfASuspendedBooking_ShowsItsWarning()
    {
        using var app = new AppSession();

        var screen = OpenLeisureItinerary(app, "MX5002", "Dana", "Hill");

        Assert.Contains("This booking is on hold", screen);
        Assert.DoesNotContain("This booking is being changed", screen);
    }

    [Fact]
    public void UpdateNow_RefetchesTheBooking_AndShowsItUpToDate()
    {
        using var app = new AppSession();
        var opened = OpenLeisureItinerary(app, "MX4001", "Robin", "Fox");
        Assert.Contains($"Last updated: {DateTime.Now:dd MMM yyyy}", opened);
        Assert.Contains("Board basis: Bed and breakfast", opened);

        var resumed = app.Do("sleep", "resume");
        Assert.DoesNotContain("Up to date", resumed);

        var room = app.Store.Bookings.Single(b => (string)b["shortRef"] == "MX4001")["itinerary"]!["Itinerary"]!["Day"]![0]!["HotelStart"]!["Room"]!;
        room["BoardBasis"] = "Half board";
        var updated = app.Do("tap Update now");
        Assert.Contains("Up to date", updated);
        Assert.Contains("Board basis: Half board", updated);
    }

    [Fact]
    public void HotelDetails_WithoutATelephoneNumber_ShowsStarsAndTheNoNumberAlert()
    {
        using var app = new AppSession();
        OpenLeisureItinerary(app, "MX4001", "Robin", "Fox");

        var hotel = app.Do("tap Hotel");
        Assert.Contains("== HotelDetailsPage: Hotel ==", hotel);
        Assert.Equal(3, hotel.Split('\n').Count(l => l.Trim() == "*"));
        Assert.Contains("Rua de Sao Miguel 5, Lisbon", hotel);
        Assert.DoesNotContain("Itinerary notes", hotel);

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
        var selector = new ItineraryProductListDataTemplateSelector
        {
            FlightDataTemplate = new DataTemplate(), RailDataTemplate = new DataTemplate(), BoatDataTemplate = new DataTemplate(),
            FlightTransferDataTemplate = new DataTemplate(), UnknownProductDataTemplate = new DataTemplate()
        };
        var templates = new Dictionary<string, DataTemplate>
        {
            ["Flight"] = selector.FlightDataTemplate, ["Rail"] = selector.RailDataTemplate, ["Boat"] = selector.BoatDataTemplate, ["FlightTransfer"] = selector.FlightTransferDataTemplate
        };

        var chosen = selector.SelectTemplate(new FlightInfoViewModel(new FlightInfo { Type = type }), null);

        Assert.Same(templates[template], chosen);
        Assert.Same(selector.UnknownProductDataTemplate, selector.SelectTemplate(type ?? "not a product", null));
    }
}
