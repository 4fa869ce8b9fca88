/*
 * Parses one fixed booking-details document with BookingDetails.FromJson, then checks the typed
 * model and the screen-label properties computed from it. In the document, some union fields hold
 * a single object and others an array. Each assert reads a field through the member for its shape
 * (PassengerClass or PassengerArray, Type or TypeArray, CardClass, StringArray), so both shapes
 * get exercised. The two tests share only the constant. The second test sets the current culture
 * first because a date label depends on it.
 */
using System.Globalization;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using Xunit;

namespace MelvaDex.Tests;

/// <summary>
/// Reads one booking-details document through BookingDetails.FromJson, with unions given both as
/// a single object and as an array, and checks the labels the itinerary screens show.
/// </summary>
public class BookingDetailsTests
{
    /// <summary>
    /// The document has two days. Day one has a two-segment flight, a hotel with two rooms (the
    /// second room's Passenger is a single object) and a car-hire start given as an object. Day two
    /// has a tour with three passengers and a car-hire end given as a one-item array.
    /// Cancellations, payments and additional info sit at document level.
    /// </summary>
    private const string Json = """
    { "summary": { "id": 1001, "shortRef": "AB1234", "destination": "Malaga", "departureDate": "2025-07-01T00:00:00",
                   "lastSaved": "2025-03-01T10:00:00Z", "lastStatusChanged": "2025-03-01T10:00:00Z" },
      "itineraryJson": { "ItineraryDocument": {
        "GeneratedDate": "2025-03-01T10:00:00Z", "Status": "OK",
        "Client": { "Title": "Mr", "FirstName": "John", "LastName": "Smith" },
        "Itinerary": { "Day": [
          { "Date": "2025-07-01T00:00:00", "Weekday": "Tuesday", "PrimaryProductLocation": "Malaga",
            "Flight": { "ProductId": 1, "StartDate": "2025-07-01T08:00:00", "SortWeighting": 10,
                        "Passenger": [ { "Name": "Mr John Smith" }, { "Name": "Mrs Jane Smith" } ],
                        "LoyaltyCards": { "Card": { "Number": "BA123", "Name": "Mr John Smith" } },
                        "Segment": [ { "OriginName": "London Gatwick", "DestinationName": "Madrid", "FlightNumber": "IB3163" },
                                     { "OriginName": "Madrid", "DestinationName": "Malaga", "FlightNumber": "IB8920" } ] },
            "HotelStart": { "ProductId": 2, "StartDate": "2025-07-01T15:00:00", "Name": "Hotel Sol", "PropertyType": "Hotel",
                            "CheckIn": "15:00", "Address": { "AddressLine": [ "1 Calle Sol", "Malaga" ] },
                            "Room": [ { "ProductId": 3, "Description": "Double", "Nights": 7,
                                        "Passenger": [ { "Name": "Mr John Smith" }, { "Name": "Mrs Jane Smith" } ] },
                                      { "ProductId": 4, "Description": "Single", "Nights": 7, "Passenger": { "Name": "Miss Amy Smith" } } ] },
            "CarStart": { "ProductId": 5, "StartDate": "2025-07-02T10:00:00", "VoucherReady": true, "PickUpDescription": "Malaga Airport",
                          "Passenger": { "Name": "Mr John Smith" }, "BookingInfo": { "Status": "Confirmed" } } },
          { "Date": "2025-07-03T00:00:00", "Weekday": "Thursday", "PrimaryProductLocation": "Seville",
            "TourStart": { "ProductId": 6, "StartDate": "2025-07-03T09:00:00", "Description": "Andalusian Highlights", "Nights": 2,
                           "Passenger": [ { "Name": "Mr John Smith" }, { "Name": "Mrs Jane Smith" }, { "Name": "Miss Amy Smith" } ],
                           "Details": { "Days": { "Day": [ { "Number": 1, "Header": "Seville" }, { "Number": 2, "Header": "Granada" } ] } } },
            "CarEnd": [ { "ProductId": 5, "StartDate": "2025-07-08T10:00:00", "BookingInfo": { "Status": "Confirmed" } } ] } ] },
        "Cancellations": { "Cancellation": [ { "Date": "2025-02-01", "Product": "Excursion", "Passenger": { "Name": "Mr John Smith" } },
                                             { "Date": "2025-02-03", "Product": "Transfer", "Notes": { "Note": [ "Refunded", "By card" ] } } ] },
        "Payments": { "Payment": [ { "Date": "2025-01-10", "Description": "Deposit", "Amount": 200.00 },
                                   { "Date": "2025-04-01", "Description": "Balance", "Amount": 1800.50 } ] },
        "AdditionalInfo": { "Voucher": { "Type": "O", "Description": "Outward e-ticket" },
                            "VaccinationInfo": { "Script": "Check with your doctor.",
                                                 "Vaccination": { "Country": "Spain",
                                                                  "RecommendedVaccination": [ { "Description": "Tetanus" }, { "Description": "Hepatitis A" } ],
                                                                  "CertificateVaccination": [ "Yellow fever" ] } } } } },
      "notes": [], "reminders": [] }
    """;

    [Fact]
    public void FromJson_ReadsProductsPassengersAndScreenLabels()
    {
        var details = BookingDetails.FromJson(Json);
        var document = details.ItineraryJson.ItineraryDocument;
        // Itinerary.Day is an array in this document, so the days are read through
        // ItineraryDayArray.
        var days = document.Itinerary.ItineraryDay.ItineraryDayArray;

        Assert.Equal(2, days.Count);
        Assert.Equal("AB1234", details.Summary.ShortRef);
        Assert.Equal("John", document.Client.FirstName);

        // A flight with two segments: the route runs from the first origin to the last destination.
        var flight = days[0].Flight.Type;
        Assert.True(flight.IsMultiSegmentFlight);
        // The whole-flight route runs from the first OriginName to the last DestinationName,
        // upper-cased. A single segment's route keeps the case of its names, and "to" stays lower
        // case in both.
        Assert.Equal("LONDON GATWICK to MALAGA", flight.RouteDescription);
        Assert.Equal("London Gatwick to Madrid", flight.Segments[0].RouteDescription);
        Assert.Equal(new[] { "Mr John Smith", "Mrs Jane Smith" }, flight.Passenger.PassengerArray.Select(p => p.Name));
        // Card is a single object here, so it is read through CardClass.
        Assert.Equal("BA123", flight.LoyaltyCards.Card.CardClass.Number);

        // A hotel with two rooms, one with two guests and one with a single guest.
        var hotel = days[0].HotelStart.Type;
        // Two Room entries make this a multi-room hotel. The hotel object has no Nights of its
        // own, yet its label shows the rooms' 7, with " accommodation" added; a room's label is
        // just "7 nights".
        Assert.True(hotel.IsMultiRoomHotel);
        Assert.Equal("7 nights accommodation", hotel.NoOfNightsLabel);
        Assert.Equal("7 nights", hotel.Rooms[0].NoOfNightsLabel);
        Assert.Equal("Miss Amy Smith", hotel.Rooms[1].Passenger.PassengerClass.Name);
        // The two AddressLine values are joined with ", ". CheckIn "15:00" becomes "From 15:00
        // hours " with a trailing space, which the assert requires.
        Assert.Equal("1 Calle Sol, Malaga", hotel.HotelAddressLabel);
        Assert.Equal("From 15:00 hours ", hotel.CheckInDescription);

        // A tour, and a car hire picked up as one object and dropped off as a list.
        var tour = days[1].TourStart.Type;
        // Tickets is a string, and it equals the count of the tour's three Passenger entries.
        Assert.Equal("3", tour.Tickets);
        // Nights 2 gives "2 nights on tour". A day header prefixes "Day N: " to Header, so Number
        // 2 with "Granada" gives "Day 2: Granada".
        Assert.Equal("2 nights on tour", tour.NoOfTourNightsLabel);
        Assert.Equal("Day 2: Granada", tour.Details.Days.Day.DayArray[1].DayHeader);

        // Read through IItineraryProduct, StartDateObj is StartDate "2025-07-02T10:00:00" parsed
        // to a DateTime. DateTime equality compares ticks and ignores Kind.
        IItineraryProduct carStart = days[0].CarStart.Type;
        Assert.Equal(new DateTime(2025, 7, 2, 10, 0, 0), carStart.StartDateObj);
        Assert.Equal("Malaga Airport", days[0].CarStart.Type.PickUpDescription);
        // CarEnd is a one-item array, so Single reads its only entry and would throw if there were
        // more.
        Assert.Equal("Confirmed", days[1].CarEnd.TypeArray.Single().BookingStatus.Status);
    }

    [Fact]
    public void FromJson_ReadsCancellationsPaymentsAndAdvice()
    {
        // The cancellation date is formatted with the current culture. Under the invariant
        // culture, "2025-02-01" comes out as "01 FEB 2025" after the product name and " cancelled
        // on ", with a trailing space.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var document = BookingDetails.FromJson(Json).ItineraryJson.ItineraryDocument;

        var cancellations = document.Cancellations.Cancellation.CancellationArray;
        Assert.Equal(2, cancellations.Length);
        Assert.Equal("Excursion cancelled on 01 FEB 2025 ", cancellations[0].CancellationHeadline);
        // Notes.Note is an array of plain strings, so it is read through StringArray.
        Assert.Equal(new[] { "Refunded", "By card" }, cancellations[1].Notes.Note.StringArray);

        // 200.00 + 1800.50 = 2000.50. Amount is a decimal, so the sum matches the decimal literal
        // exactly.
        Assert.Equal(2000.50m, document.Payments.Payment.PaymentArray.Sum(p => p.Amount));

        Assert.Equal("O", document.AdditionalInfo.Voucher.VoucherClass.Type);
        // Vaccination is a single object here. Its two recommended descriptions are joined with
        // Environment.NewLine. With no mandatory list in the document, that description is null
        // rather than empty. CertificateVaccination's strings are returned as an array.
        var spain = document.AdditionalInfo.VaccinationInfo.Vaccinations.VaccinationClass;
        Assert.Equal("Tetanus" + Environment.NewLine + "Hepatitis A", spain.RecommendedVaccinationDescription);
        Assert.Null(spain.MandatoryVaccinationDescription);
        Assert.Equal(new[] { "Yellow fever" }, spain.CertificateVaccinationDescriptions);
    }
}
