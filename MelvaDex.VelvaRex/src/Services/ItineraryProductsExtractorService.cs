/*
 * Turns a booking's itinerary document into a flat, date-ordered list of product objects for
 * display, and derives vouchers and a near-departure flag from the same data.
 * GetItineraryProductsAsync stores the booking and the output list in fields, walks every
 * itinerary day, and hands each product slot to an Extract method. That method fills in display
 * text (passenger names, airline or rail operator names, check-in and seat text, loyalty cards)
 * and appends the product to the shared list. The airline, rail and check-in helpers read coding
 * tables from the stored booking, so they only work after GetItineraryProductsAsync has set that
 * field. Once extraction ends, the list is grouped by calendar day and copied in sorted order into
 * the caller's second list; GetItineraryVouchers and IsAnyFlightProductsAboutToDepart read only
 * their own arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelvaDex.CommonCode.Models;
using MelvaDex.CommonCode.Models.MyBookingDetails;
using MelvaDex.VelvaRex.Resources;
using MelvaDex.VelvaRex.ViewModels.MyBookingDetails.FullItinerary;

namespace MelvaDex.VelvaRex.Services
{
    /// <summary>
    /// Keeps per-call state in its two fields, so the booking and list from the latest
    /// GetItineraryProductsAsync call stay in the instance until the next call replaces them.
    /// </summary>
    public class ItineraryProductsExtractorService : IItineraryProductsExtractorService
    {
        private const string Tag = "ItineraryProductsExtractorService - ";

        /// <summary>
        /// Booking from the latest GetItineraryProductsAsync call; ExtractAirlineName,
        /// ExtractRailOperatorName and ExtractCheckInInfo reach the AdditionalInfo coding tables
        /// through it instead of taking the booking as a parameter.
        /// </summary>
        private Booking m_myBooking;
        /// <summary>
        /// The caller's own list, not a copy, so every product appended by an Extract method is
        /// visible to the caller, and any entries the list already held are sorted along with the
        /// new ones.
        /// </summary>
        private List<IItineraryProduct> m_itineraryProducts;

        /// <summary>
        /// Fills itineraryProducts in extraction order and appends the same products to
        /// sortedItineraryProducts in display order; neither list is cleared first, so passing
        /// non-empty lists adds to what they already hold. The work runs on a thread-pool thread
        /// through Task.Run, and the returned task completes once both lists are filled.
        /// </summary>
        public async Task GetItineraryProductsAsync(Booking booking, List<IItineraryProduct> itineraryProducts, List<IItineraryProduct> sortedItineraryProducts)
        {
            await Task.Run(() =>
            {
                // Both fields must be set before any Extract call, because the airline, rail and
                // check-in helpers read the coding tables through m_myBooking.
                m_myBooking = booking;
                m_itineraryProducts = itineraryProducts;

                // With no itinerary day at all, extraction is skipped, but the sort below still
                // runs over whatever itineraryProducts already held.
                if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay != null)
                {
                    // An itinerary day arrives either as one object or as an array; the single
                    // form is tested first and wins if both are set, and every product in it
                    // shares that day's PrimaryProductLocation.
                    if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass != null)
                    {
                        // Extraction order only matters for ties: the LINQ sorts below are stable,
                        // so products with the same date, SortWeighting and StartDateObj keep the
                        // order in which they are appended here, tour starts first and flights
                        // last.
                        ExtractTourStartProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.TourStart,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractTourEndProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.TourEnd,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractCarStartProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.CarStart,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractCarEndProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.CarEnd,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractHotelStartProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.HotelStart,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractHotelEndProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.HotelEnd,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractExcursionProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.Excursion,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractTransferStartProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.TransferStart,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractTransferEndProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.TransferEnd,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractMeetAndGreetProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.MeetAndGreet,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractGreenFeeProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.GreenFee,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);

                        ExtractFlightProduct(m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.Flight,
                            m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.PrimaryProductLocation);
                    }
                    else if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayArray != null)
                    {
                        // Each array entry is one day, and its products receive that entry's own
                        // PrimaryProductLocation rather than a shared one.
                        foreach (var obj in m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayArray)
                        {
                            ExtractTourStartProduct(obj.TourStart, obj.PrimaryProductLocation);
                            ExtractTourEndProduct(obj.TourEnd, obj.PrimaryProductLocation);
                            ExtractCarStartProduct(obj.CarStart, obj.PrimaryProductLocation);
                            ExtractCarEndProduct(obj.CarEnd, obj.PrimaryProductLocation);
                            ExtractHotelStartProduct(obj.HotelStart, obj.PrimaryProductLocation);
                            ExtractHotelEndProduct(obj.HotelEnd, obj.PrimaryProductLocation);
                            ExtractExcursionProduct(obj.Excursion, obj.PrimaryProductLocation);
                            ExtractTransferStartProduct(obj.TransferStart, obj.PrimaryProductLocation);
                            ExtractTransferEndProduct(obj.TransferEnd, obj.PrimaryProductLocation);
                            ExtractMeetAndGreetProduct(obj.MeetAndGreet, obj.PrimaryProductLocation);
                            ExtractGreenFeeProduct(obj.GreenFee, obj.PrimaryProductLocation);
                            ExtractFlightProduct(obj.Flight, obj.PrimaryProductLocation);
                        }
                    }
                }

                // If anything in this block throws, the exception is discarded and
                // sortedItineraryProducts keeps whatever was added before the throw; exceptions
                // from the extraction above are not caught here and fault the returned task
                // instead.
                try
                {
                    // Groups by the calendar date of StartDateObj, ignoring time of day, and
                    // orders the groups by ascending date. Example: A on day 1 at 09:00 with
                    // SortWeighting 3, B on day 1 at 14:00 with weighting 1 and C on day 2 at
                    // 07:00 with weighting 0 form the groups {A, B} and {C}.
                    var groupedList = m_itineraryProducts.GroupBy(product => product.StartDateObj.Date).OrderBy(g => g.Key);

                    foreach (var innerGroup in groupedList)
                    {
                        // Within one day, SortWeighting decides first and start time only breaks
                        // ties, so the example above comes out as B, A, C even though A starts
                        // earlier than B.
                        foreach (var singleValue in innerGroup.OrderBy(x => x.SortWeighting).ThenBy(x => x.StartDateObj))
                        {
                            sortedItineraryProducts.Add(singleValue);
                        }
                    }

                    // This code only ever sets IsLast to true, and only on the final product of
                    // the whole sorted list, not on the last product of each day.
                    if (sortedItineraryProducts != null && sortedItineraryProducts.Count > 0)
                    {
                        sortedItineraryProducts.Last().IsLast = true;
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Appends vouchers in the order of itineraryProducts without clearing itineraryVouchers
        /// first. A product matching none of the six type checks below adds nothing.
        /// </summary>
        public void GetItineraryVouchers(List<IItineraryProduct> itineraryProducts, List<ItineraryVoucher> itineraryVouchers)
        {
            foreach (var product in itineraryProducts)
            {
                if (product is HotelStart)
                {
                    var hotelStart = product as HotelStart;

                    // A multi-room hotel yields one voucher per room, each keyed by that room's
                    // ProductId but sharing the hotel name and hotel object, so three rooms give
                    // three vouchers; otherwise a single voucher uses MyRoom's ProductId.
                    if (hotelStart.IsMultiRoomHotel)
                    {
                        foreach (var room in hotelStart.Rooms)
                        {
                            itineraryVouchers.Add(new ItineraryVoucher(room.ProductId.ToString(), hotelStart.Name, ItineraryVoucher.VoucherType.Hotel, hotelStart));
                        }
                    }
                    else
                    {
                        itineraryVouchers.Add(new ItineraryVoucher(hotelStart.MyRoom.ProductId.ToString(), hotelStart.Name, ItineraryVoucher.VoucherType.Hotel, hotelStart));
                    }
                }
                else if (product is TourStart)
                {
                    var tourStart = product as TourStart;
                    // Tour, excursion, transfer and green fee vouchers all take the product's
                    // ProductId as key and its Description as text.
                    itineraryVouchers.Add(new ItineraryVoucher(tourStart.ProductId.ToString(), tourStart.Description, ItineraryVoucher.VoucherType.Tour, tourStart));
                }
                else if (product is CarStart)
                {
                    var carStart = product as CarStart;
                    // Car vouchers use PickUpDescription as their text, where the other kinds use
                    // Description or the hotel Name.
                    itineraryVouchers.Add(new ItineraryVoucher(carStart.ProductId.ToString(), carStart.PickUpDescription, ItineraryVoucher.VoucherType.Car, carStart));
                }
                else if (product is Excursion)
                {
                    var excursion = product as Excursion;
                    itineraryVouchers.Add(new ItineraryVoucher(excursion.ProductId.ToString(), excursion.Description, ItineraryVoucher.VoucherType.Excursion, excursion));
                }
                else if (product is TransferStart)
                {
                    var transferStart = product as TransferStart;
                    itineraryVouchers.Add(new ItineraryVoucher(transferStart.ProductId.ToString(), transferStart.Description, ItineraryVoucher.VoucherType.Transfer, transferStart));
                }
                else if (product is GreenFee)
                {
                    var greenFee = product as GreenFee;
                    itineraryVouchers.Add(new ItineraryVoucher(greenFee.ProductId.ToString(), greenFee.Description, ItineraryVoucher.VoucherType.GreenFee, greenFee));
                }
            }
        }

        /// <summary>
        /// Returns true when a flight departs today within five hours. In the array form, every day
        /// is examined until one has such a flight.
        /// </summary>
        public bool IsAnyFlightProductsAboutToDepart(Booking booking)
        {
            // Mirrors the day walk in GetItineraryProductsAsync, single day form first and then
            // each day of the array form. It reads only the booking argument, not the fields, so
            // it does not depend on a prior extraction.
            if (booking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay != null)
            {
                if (booking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass != null)
                {
                    return CheckIfFlightProductsAboutToDepart(booking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayClass?.Flight);
                }
                else if (booking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayArray != null)
                {
                    foreach (var obj in booking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.Itinerary?.ItineraryDay.ItineraryDayArray)
                    {
                        // The search stops at the first day with a flight about to depart.
                        if (CheckIfFlightProductsAboutToDepart(obj.Flight))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the lookups chosen by flight.Type and then, for every type, the seat text,
        /// passenger names and location URI before appending the flight. A single FlightInfo wins
        /// over the array form when both are set, and a null union adds nothing.
        /// </summary>
        private void ExtractFlightProduct(TypeUnion<FlightInfo>? flightInfo, string primaryProductLocation)
        {
            if (flightInfo != null)
            {
                if (flightInfo?.Type != null)
                {
                    var flight = flightInfo.Value.Type;

                    // The case codes decide which lookups run: "F" gets the airline name, the
                    // online check-in flag and loyalty cards; "R" gets only the rail operator
                    // name; "B" and any other value, including null, get only the airline name.
                    switch (flight.Type)
                    {
                        case "F":
                            GetAirlineName(flight.Segment);
                            GetCheckInInfo(flight.Segment);
                            GetLoyaltyCardsInfo(flight);
                            break;
                        case "R":
                            GetRailOperatorName(flight.Segment);
                            break;
                        case "B":
                            GetAirlineName(flight.Segment);
                            break;
                        default:
                            GetAirlineName(flight.Segment);
                            break;
                    }
                    // These steps run for every flight type, after the type-specific lookups.
                    GetSeatAlloctionDescription(flight.Segment);
                    GetPassengerName(flight);
                    flight.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(flight);
                }
                else if (flightInfo?.TypeArray != null)
                {
                    // Each flight in the array form gets the same treatment as the single form and
                    // shares the same primaryProductLocation.
                    foreach (var obj in flightInfo?.TypeArray)
                    {
                        switch (obj.Type)
                        {
                            case "F":
                                GetAirlineName(obj.Segment);
                                GetCheckInInfo(obj.Segment);
                                GetLoyaltyCardsInfo(obj);
                                break;
                            case "R":
                                GetRailOperatorName(obj.Segment);
                                break;
                            case "B":
                                GetAirlineName(obj.Segment);
                                break;
                            default:
                                GetAirlineName(obj.Segment);
                                break;
                        }
                        GetSeatAlloctionDescription(obj.Segment);
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one segment departs on the current day of year with at most five
        /// hours left. Example with the time now 10:00: a 14:30 departure is 4.5 hours away and
        /// counts, while a 16:00 departure is 6 hours away and does not.
        /// </summary>
        private bool CheckIfFlightProductsAboutToDepart(TypeUnion<FlightInfo>? flightInfo)
        {
            if (flightInfo != null)
            {
                if (flightInfo?.Type != null)
                {
                    // Segments come as one object or as an array, tested in that order, and the
                    // same day and five-hour test is applied to each segment.
                    if (flightInfo?.Type.Segment.Type != null)
                    {
                        var segmentType = flightInfo?.Type.Segment.Type;

                        if (segmentType?.DepartureDateObj.DayOfYear == DateTime.Now.DayOfYear)
                        {
                            // The subtraction works on nullable values; the day check above has
                            // already excluded a null segment, since a null DayOfYear never equals
                            // today's.
                            if ((segmentType?.DepartureDateObj - DateTime.Now) <= TimeSpan.FromHours(5))
                            {
                                return true;
                            }
                        }
                    }
                    else if (flightInfo?.Type.Segment.TypeArray != null)
                    {
                        foreach (var segment in flightInfo?.Type.Segment.TypeArray)
                        {
                            // A null entry in the segment array makes the day comparison false, so
                            // it is passed over rather than dereferenced.
                            if (segment?.DepartureDateObj.DayOfYear == DateTime.Now.DayOfYear)
                            {
                                if ((segment?.DepartureDateObj - DateTime.Now) <= TimeSpan.FromHours(5))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (flightInfo?.TypeArray != null)
                {
                    // For the array form each flight is checked in turn, and the first qualifying
                    // segment of any flight ends the search.
                    foreach (var obj in flightInfo?.TypeArray)
                    {
                        if (obj.Segment.Type != null)
                        {
                            var segmentType = obj.Segment.Type;

                            if (segmentType?.DepartureDateObj.DayOfYear == DateTime.Now.DayOfYear)
                            {
                                if ((segmentType?.DepartureDateObj - DateTime.Now) <= TimeSpan.FromHours(5))
                                {
                                    return true;
                                }
                            }
                        }
                        else if (obj.Segment.TypeArray != null)
                        {
                            foreach (var segment in obj.Segment.TypeArray)
                            {
                                if (segment?.DepartureDateObj.DayOfYear == DateTime.Now.DayOfYear)
                                {
                                    if ((segment?.DepartureDateObj - DateTime.Now) <= TimeSpan.FromHours(5))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached when no flight or segment passes the test, including when flightInfo is
            // null.
            return false;
        }

        /// <summary>
        /// Applies ExtractAirlineName to the single segment or to each segment of the array; with
        /// neither form set, nothing changes.
        /// </summary>
        private void GetAirlineName(TypeUnion<Segment> segment)
        {
            if (segment.Type != null)
            {
                var segmentValue = segment.Type;
                ExtractAirlineName(segmentValue);
            }
            else if (segment.TypeArray != null)
            {
                foreach (var segmentValue in segment.TypeArray)
                {
                    ExtractAirlineName(segmentValue);
                }
            }
        }

        /// <summary>
        /// Looks up the segment's airline in the AirlineCoding table reached through m_myBooking,
        /// so it depends on GetItineraryProductsAsync having set that field. In the array form the
        /// first matching entry wins; with no match, AirlineName keeps its prior value.
        /// </summary>
        private void ExtractAirlineName(Segment segmentValue)
        {
            if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding != null)
            {
                if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.Type != null)
                {
                    var airlineCodingValue = m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.Type;
                    ParseAirlineName(segmentValue, airlineCodingValue);
                }
                else if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.TypeArray != null)
                {
                    foreach (var airlineCodingValue in m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.TypeArray)
                    {
                        if (ParseAirlineName(segmentValue, airlineCodingValue))
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NodeText is split at its first hyphen: the code is everything before the character in
        /// front of the hyphen, and the name is the rest with "- " removed. Example: "XY - Example
        /// Air" has the hyphen at index 3, so hyphenPosition is 2, the code is "XY", and
        /// Substring(3), "- Example Air", becomes "Example Air". Returns true only on a
        /// case-insensitive match under the current culture.
        /// </summary>
        private bool ParseAirlineName(Segment segmentValue, AirlineCoding airlineCodingValue)
        {
            var airlineNameParsed = false;

            // With no hyphen IndexOf returns -1, giving -2, and a hyphen at index 0 gives -1;
            // Substring then throws ArgumentOutOfRangeException, which propagates out of the
            // extraction task.
            var hyphenPosition = airlineCodingValue.NodeText.IndexOf("-") - 1;
            var airlineCode = airlineCodingValue.NodeText.Substring(0, hyphenPosition);

            if (segmentValue.AirlineCode.Equals(airlineCode, StringComparison.CurrentCultureIgnoreCase))
            {
                // Replace strips every "- " in the text, not only the separator, so a name that
                // itself contains "- " loses it too.
                segmentValue.AirlineName = airlineCodingValue.NodeText.Substring(airlineCodingValue.NodeText.IndexOf("-")).Replace("- ", "");

                airlineNameParsed = true;
            }

            return airlineNameParsed;
        }

        /// <summary>
        /// Same shape as GetAirlineName, running ExtractRailOperatorName on the single segment or
        /// on each array segment.
        /// </summary>
        private void GetRailOperatorName(TypeUnion<Segment> segment)
        {
            if (segment.Type != null)
            {
                var segmentValue = segment.Type;
                ExtractRailOperatorName(segmentValue);
            }
            else if (segment.TypeArray != null)
            {
                foreach (var segmentValue in segment.TypeArray)
                {
                    ExtractRailOperatorName(segmentValue);
                }
            }
        }

        /// <summary>
        /// Same lookup as ExtractAirlineName but against RailCoding, whose entries are plain
        /// strings in a single or array form; the first match wins, and no match leaves
        /// RailOperatorName unchanged.
        /// </summary>
        private void ExtractRailOperatorName(Segment segmentValue)
        {
            if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.RailCoding != null)
            {
                if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.RailCoding.String != null)
                {
                    var railOperatorcodingValue = m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.RailCoding.String;
                    ParseRailOperatorName(segmentValue, railOperatorcodingValue);
                }
                else if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.RailCoding.StringArray != null)
                {
                    foreach (var railOperatorcodingValue in m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.RailCoding.StringArray)
                    {
                        if (ParseRailOperatorName(segmentValue, railOperatorcodingValue))
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same code and name split as ParseAirlineName, with the same exception when the
        /// hyphen is missing or at index 0. The rail code is compared against the segment's
        /// AirlineCode.
        /// </summary>
        private bool ParseRailOperatorName(Segment segmentValue, string railCodingValue)
        {
            var railOperatorNameParsed = false;

            var hyphenPosition = railCodingValue.IndexOf("-") - 1;
            var railOperatorCode = railCodingValue.Substring(0, hyphenPosition);

            if (segmentValue.AirlineCode.Equals(railOperatorCode, StringComparison.CurrentCultureIgnoreCase))
            {
                segmentValue.RailOperatorName = railCodingValue.Substring(railCodingValue.IndexOf("-")).Replace("- ", "");

                railOperatorNameParsed = true;
            }

            return railOperatorNameParsed;
        }

        /// <summary>
        /// Runs ExtractCheckInInfo on the single segment or on each array segment.
        /// </summary>
        private void GetCheckInInfo(TypeUnion<Segment> segment)
        {
            if (segment.Type != null)
            {
                var segmentValue = segment.Type;
                ExtractCheckInInfo(segmentValue);
            }
            else if (segment.TypeArray != null)
            {
                foreach (var segmentValue in segment.TypeArray)
                {
                    ExtractCheckInInfo(segmentValue);
                }
            }
        }

        /// <summary>
        /// Walks the same AirlineCoding table as ExtractAirlineName, so an entry matched there is
        /// matched here as well; each entry's text is split again rather than reused.
        /// </summary>
        private void ExtractCheckInInfo(Segment segmentValue)
        {
            if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding != null)
            {
                if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.Type != null)
                {
                    var airlineCodingValue = m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.Type;
                    ParseCheckInInfo(segmentValue, airlineCodingValue);
                }
                else if (m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.TypeArray != null)
                {
                    foreach (var airlineCodingValue in m_myBooking?.BookingDetails?.ItineraryJson?.ItineraryDocument?.AdditionalInfo?.AirlineCoding.TypeArray)
                    {
                        if (ParseCheckInInfo(segmentValue, airlineCodingValue))
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The matching coding entry decides the flag: a non-blank CheckinAirlineCode sets
        /// CanOnlineCheckin to true, and a null, empty or whitespace one sets it to false. Without
        /// a match the flag is not touched.
        /// </summary>
        private bool ParseCheckInInfo(Segment segmentValue, AirlineCoding airlineCodingValue)
        {
            var checkInInfoParsed = false;

            // Same hyphen split as ParseAirlineName, with the same exception when the hyphen is
            // missing or comes first.
            var hyphenPosition = airlineCodingValue.NodeText.IndexOf("-") - 1;
            var airlineCode = airlineCodingValue.NodeText.Substring(0, hyphenPosition);

            if (segmentValue.AirlineCode.Equals(airlineCode, StringComparison.CurrentCultureIgnoreCase))
            {
                segmentValue.CanOnlineCheckin = !string.IsNullOrWhiteSpace(airlineCodingValue.CheckinAirlineCode);
                checkInInfoParsed = true;
            }

            return checkInInfoParsed;
        }

        /// <summary>
        /// Runs the seat text builder on the single segment or on each array segment.
        /// </summary>
        private void GetSeatAlloctionDescription(TypeUnion<Segment> segment)
        {
            if (segment.Type != null)
            {
                var segmentValue = segment.Type;
                ExtractSeatAlloctionDescription(segmentValue);
            }
            else if (segment.TypeArray != null)
            {
                foreach (var segmentValue in segment.TypeArray)
                {
                    ExtractSeatAlloctionDescription(segmentValue);
                }
            }
        }

        /// <summary>
        /// Builds the seat text as the localized SeatRequestsLabel followed directly by the request
        /// values; for example, a StringArray of "12A" and "12B" gives the label then "12A, 12B".
        /// An empty array or no seat data sets the description to null, overwriting any earlier
        /// value.
        /// </summary>
        private void ExtractSeatAlloctionDescription(Segment segmentValue)
        {
            if (segmentValue.SeatAllocation.String != null)
            {
                segmentValue.SeatAllocationDescription = $"{AppResources.SeatRequestsLabel}" + segmentValue.SeatAllocation.String;
            }
            else if (segmentValue.SeatAllocation.StringArray != null)
            {
                if (segmentValue.SeatAllocation.StringArray.Count > 0)
                {
                    segmentValue.SeatAllocationDescription = $"{AppResources.SeatRequestsLabel}" + string.Join(", ", segmentValue.SeatAllocation.StringArray);
                }
                else
                {
                    segmentValue.SeatAllocationDescription = null;
                }
            }
            else
            {
                segmentValue.SeatAllocationDescription = null;
            }
        }

        /// <summary>
        /// Formats each passenger as Name, or as Name followed by " (", AgedLabel, Age and ")" when
        /// Age is set, so Name "A" with Age 7 gives "A (" + AgedLabel + "7)". One passenger sets
        /// PassengerName and a one-item list; several are joined with ", " for PassengerName and
        /// kept as the list. With neither form present, or an empty array, both properties keep
        /// their earlier values.
        /// </summary>
        private void GetPassengerName(CommonItineraryProductBase product)
        {
            if (product.Passenger.PassengerClass != null)
            {
                var passengerNameList = new List<string>();
                var passengerNameValue = product.Passenger.PassengerClass;

                if (passengerNameValue.Age != null)
                {
                    product.PassengerName = passengerNameValue.Name + " (" + $"{AppResources.AgedLabel}" + passengerNameValue.Age + ")";
                }
                else
                {
                    product.PassengerName = passengerNameValue.Name;
                }

                passengerNameList.Add(product.PassengerName);
                product.PassengerNameList = passengerNameList;
            }
            else if (product.Passenger.PassengerArray != null && product.Passenger.PassengerArray.Count > 0)
            {
                var passengerNameList = new List<string>();

                foreach (var passenger in product.Passenger.PassengerArray)
                {
                    if (passenger.Age != null)
                    {
                        passengerNameList.Add(passenger.Name + " (" + $"{AppResources.AgedLabel}" + passenger.Age + ")");
                    }
                    else
                    {
                        passengerNameList.Add(passenger.Name);
                    }
                }

                product.PassengerName = string.Join(", ", passengerNameList);
                product.PassengerNameList = passengerNameList;
            }
        }

        /// <summary>
        /// Called only for "F" flights. One card becomes "Number - Name", and several become one
        /// such entry per line; an empty array or no cards leaves LoyaltyCardsInfo unchanged.
        /// </summary>
        private void GetLoyaltyCardsInfo(FlightInfo product)
        {
            if (product.LoyaltyCards?.Card.CardClass != null)
            {
                var loyaltyCardValue = product.LoyaltyCards?.Card.CardClass;

                product.LoyaltyCardsInfo = loyaltyCardValue.Number + " - " + loyaltyCardValue.Name;
            }
            else if (product.LoyaltyCards?.Card.CardArray != null)
            {
                if (product.LoyaltyCards?.Card.CardArray.Count > 0)
                {
                    var loyaltyCardList = new List<string>();

                    foreach (var loyaltyCardValue in product.LoyaltyCards?.Card.CardArray)
                    {
                        loyaltyCardList.Add(loyaltyCardValue.Number + " - " + loyaltyCardValue.Name);
                    }

                    // Joining with the literal "{0}" and then formatting with Environment.NewLine
                    // puts a line break between cards: "1 - X" and "2 - Y" give "1 - X{0}2 - Y",
                    // which is then formatted into "1 - X", a newline, and "2 - Y".
                    var loyaltyCardString = string.Join("{0}", loyaltyCardList);

                    product.LoyaltyCardsInfo = string.Format(loyaltyCardString, Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// The product Extract methods share this shape: a non-null single value wins over the
        /// array form, each product gets passenger names and the day's location URI, and then it is
        /// appended to m_itineraryProducts. A null union adds nothing.
        /// </summary>
        private void ExtractTourStartProduct(TypeUnion<TourStart>? tourStart, string primaryProductLocation)
        {
            if (tourStart != null)
            {
                if (tourStart?.Type != null)
                {
                    GetPassengerName(tourStart?.Type);
                    // Value can be read directly here because the outer check has excluded a null
                    // union.
                    tourStart.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(tourStart?.Type);
                }
                else if (tourStart?.TypeArray != null)
                {
                    foreach (var obj in tourStart?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Tour ends follow the shared Extract shape; GetItineraryVouchers has no branch for them,
        /// so they only become display entries.
        /// </summary>
        private void ExtractTourEndProduct(TypeUnion<TourEnd>? tourEnd, string primaryProductLocation)
        {
            if (tourEnd != null)
            {
                if (tourEnd?.Type != null)
                {
                    GetPassengerName(tourEnd?.Type);
                    tourEnd.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(tourEnd?.Type);
                }
                else if (tourEnd?.TypeArray != null)
                {
                    foreach (var obj in tourEnd?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Car starts follow the shared Extract shape; GetItineraryVouchers later keys their
        /// voucher on ProductId with PickUpDescription as text.
        /// </summary>
        private void ExtractCarStartProduct(TypeUnion<CarStart>? carStart, string primaryProductLocation)
        {
            if (carStart != null)
            {
                if (carStart?.Type != null)
                {
                    GetPassengerName(carStart?.Type);
                    carStart.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(carStart?.Type);
                }
                else if (carStart?.TypeArray != null)
                {
                    foreach (var obj in carStart?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Car ends follow the shared Extract shape, and GetItineraryVouchers has no branch for
        /// them.
        /// </summary>
        private void ExtractCarEndProduct(TypeUnion<CarEnd>? carEnd, string primaryProductLocation)
        {
            if (carEnd != null)
            {
                if (carEnd?.Type != null)
                {
                    GetPassengerName(carEnd?.Type);
                    carEnd.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(carEnd?.Type);
                }
                else if (carEnd?.TypeArray != null)
                {
                    foreach (var obj in carEnd?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Hotel starts name their guests per room, on each Room's GuestName and GuestNameList, and
        /// leave the product's own PassengerName untouched.
        /// </summary>
        private void ExtractHotelStartProduct(TypeUnion<HotelStart>? hotelStart, string primaryProductLocation)
        {
            if (hotelStart != null)
            {
                if (hotelStart?.Type != null)
                {
                    GetHotelStartGuestName(hotelStart.Value.Type.Room);
                    hotelStart.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(hotelStart?.Type);
                }
                else if (hotelStart?.TypeArray != null)
                {
                    foreach (var obj in hotelStart?.TypeArray)
                    {
                        GetHotelStartGuestName(obj.Room);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Names guests for the single room or for each room in the array.
        /// </summary>
        private void GetHotelStartGuestName(TypeUnion<Room> room)
        {
            if (room.Type != null)
            {
                var roomValue = room.Type;
                ExtractHotelStartGuestName(roomValue);
            }
            else if (room.TypeArray != null)
            {
                foreach (var roomValue in room.TypeArray)
                {
                    ExtractHotelStartGuestName(roomValue);
                }
            }
        }

        /// <summary>
        /// Uses the same name and age format as GetPassengerName but writes to the room instead of
        /// the product; a room with no passengers keeps its earlier guest fields.
        /// </summary>
        private void ExtractHotelStartGuestName(Room roomValue)
        {
            if (roomValue.Passenger.PassengerClass != null)
            {
                var passengerNameList = new List<string>();
                var passengerValue = roomValue.Passenger.PassengerClass;

                if (passengerValue.Age != null)
                {
                    roomValue.GuestName = passengerValue.Name + " (" + $"{AppResources.AgedLabel}" + passengerValue.Age + ")";
                }
                else
                {
                    roomValue.GuestName = passengerValue.Name;
                }

                passengerNameList.Add(roomValue.GuestName);
                roomValue.GuestNameList = passengerNameList;
            }
            else if (roomValue.Passenger.PassengerArray != null && roomValue.Passenger.PassengerArray.Count > 0)
            {
                var passengerNameList = new List<string>();

                foreach (var passenger in roomValue.Passenger.PassengerArray)
                {
                    if (passenger.Age != null)
                    {
                        passengerNameList.Add(passenger.Name + " (" + $"{AppResources.AgedLabel}" + passenger.Age + ")");
                    }
                    else
                    {
                        passengerNameList.Add(passenger.Name);
                    }
                }

                roomValue.GuestName = string.Join(", ", passengerNameList);
                roomValue.GuestNameList = passengerNameList;
            }
        }

        /// <summary>
        /// Unlike a hotel start, a hotel end also gets PassengerName and PassengerNameList, built
        /// from its rooms' guests.
        /// </summary>
        private void ExtractHotelEndProduct(TypeUnion<HotelEnd>? hotelEnd, string primaryProductLocation)
        {
            if (hotelEnd != null)
            {
                if (hotelEnd?.Type != null)
                {
                    GetHotelEndGuestName(hotelEnd?.Type);
                    hotelEnd.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(hotelEnd?.Type);
                }
                else if (hotelEnd?.TypeArray != null)
                {
                    foreach (var obj in hotelEnd?.TypeArray)
                    {
                        GetHotelEndGuestName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// A single room copies its guest text and list to the product, so both refer to the same
        /// list object. Several rooms are flattened into one list in room order, so rooms with
        /// guests {A, B} and {C} give "A, B, C". With an empty room array, the product's fields are
        /// left as they were.
        /// </summary>
        private void GetHotelEndGuestName(HotelEnd product)
        {
            if (product.Room.Type != null)
            {
                var roomValue = product.Room.Type;
                ExtractHotelEndGuestName(roomValue);
                product.PassengerName = roomValue.GuestName;
                product.PassengerNameList = roomValue.GuestNameList;
            }
            else if (product.Room.TypeArray != null && product.Room.TypeArray.Count > 0)
            {
                var passengerNameList = new List<string>();

                foreach (var roomValue in product.Room.TypeArray)
                {
                    ExtractHotelEndGuestName(roomValue);

                    foreach (var guest in roomValue.GuestNameList)
                    {
                        passengerNameList.Add(guest);
                    }
                }

                product.PassengerName = string.Join(", ", passengerNameList);
                product.PassengerNameList = passengerNameList;
            }
        }

        /// <summary>
        /// Applies the same formatting as ExtractHotelStartGuestName, here to the rooms of a hotel
        /// end.
        /// </summary>
        private void ExtractHotelEndGuestName(Room roomValue)
        {
            if (roomValue.Passenger.PassengerClass != null)
            {
                var passengerNameList = new List<string>();
                var passengerValue = roomValue.Passenger.PassengerClass;

                if (passengerValue.Age != null)
                {
                    roomValue.GuestName = passengerValue.Name + " (" + $"{AppResources.AgedLabel}" + passengerValue.Age + ")";
                }
                else
                {
                    roomValue.GuestName = passengerValue.Name;
                }

                passengerNameList.Add(roomValue.GuestName);
                roomValue.GuestNameList = passengerNameList;
            }
            else if (roomValue.Passenger.PassengerArray != null && roomValue.Passenger.PassengerArray.Count > 0)
            {
                var passengerNameList = new List<string>();

                foreach (var passenger in roomValue.Passenger.PassengerArray)
                {
                    if (passenger.Age != null)
                    {
                        passengerNameList.Add(passenger.Name + " (" + $"{AppResources.AgedLabel}" + passenger.Age + ")");
                    }
                    else
                    {
                        passengerNameList.Add(passenger.Name);
                    }
                }

                roomValue.GuestName = string.Join(", ", passengerNameList);
                roomValue.GuestNameList = passengerNameList;
            }
        }

        /// <summary>
        /// Excursions follow the shared Extract shape and later become Excursion vouchers keyed on
        /// ProductId.
        /// </summary>
        private void ExtractExcursionProduct(TypeUnion<Excursion>? excursion, string primaryProductLocation)
        {
            if (excursion != null)
            {
                if (excursion?.Type != null)
                {
                    GetPassengerName(excursion?.Type);
                    excursion.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(excursion?.Type);
                }
                else if (excursion?.TypeArray != null)
                {
                    foreach (var obj in excursion?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Transfer starts follow the shared Extract shape and later become Transfer vouchers.
        /// </summary>
        private void ExtractTransferStartProduct(TypeUnion<TransferStart>? transferStart, string primaryProductLocation)
        {
            if (transferStart != null)
            {
                if (transferStart?.Type != null)
                {
                    GetPassengerName(transferStart?.Type);
                    transferStart.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(transferStart?.Type);
                }
                else if (transferStart?.TypeArray != null)
                {
                    foreach (var obj in transferStart?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Transfer ends follow the shared Extract shape, and GetItineraryVouchers has no branch
        /// for them.
        /// </summary>
        private void ExtractTransferEndProduct(TypeUnion<TransferEnd>? transferEnd, string primaryProductLocation)
        {
            if (transferEnd != null)
            {
                if (transferEnd?.Type != null)
                {
                    GetPassengerName(transferEnd?.Type);
                    transferEnd.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(transferEnd?.Type);
                }
                else if (transferEnd?.TypeArray != null)
                {
                    foreach (var obj in transferEnd?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Meet-and-greet products only get the location URI before being appended; no passenger
        /// names are built for them.
        /// </summary>
        private void ExtractMeetAndGreetProduct(TypeUnion<MeetAndGreet>? meetAndGreet, string primaryProductLocation)
        {
            if (meetAndGreet != null)
            {
                if (meetAndGreet?.Type != null)
                {
                    meetAndGreet.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(meetAndGreet?.Type);
                }
                else if (meetAndGreet?.TypeArray != null)
                {
                    foreach (var obj in meetAndGreet?.TypeArray)
                    {
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Green fees follow the shared Extract shape, and GetItineraryVouchers later turns each
        /// one into a GreenFee voucher.
        /// </summary>
        private void ExtractGreenFeeProduct(TypeUnion<GreenFee>? greenFee, string primaryProductLocation)
        {
            if (greenFee != null)
            {
                if (greenFee?.Type != null)
                {
                    GetPassengerName(greenFee?.Type);
                    greenFee.Value.Type.PrimaryProductLocationUri = primaryProductLocation;

                    m_itineraryProducts.Add(greenFee?.Type);
                }
                else if (greenFee?.TypeArray != null)
                {
                    foreach (var obj in greenFee?.TypeArray)
                    {
                        GetPassengerName(obj);
                        obj.PrimaryProductLocationUri = primaryProductLocation;

                        m_itineraryProducts.Add(obj);
                    }
                }
            }
        }
    }
}
