/*
 * Maps one tour-start entry of a booking itinerary from JSON and adds read-only properties,
 * ignored by the serializer, that turn its raw fields into display text using AppResources labels.
 * Each derived property recomputes on every read and keeps no state of its own.
 */
using System;
using Newtonsoft.Json;
using MelvaDex.CommonCode.Resources;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Models.MyBookingDetails
{
    public class TourStart : CommonItineraryProductBase
    {
        [JsonProperty("Version")]
        public string Version { get; set; }

        [JsonProperty("VoucherReady")]
        public bool VoucherReady { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("RateType")]
        public string RateType { get; set; }

        [JsonProperty("Nights")]
        public long Nights { get; set; }

        [JsonProperty("Location")]
        public string Location { get; set; }

        [JsonProperty("Information")]
        public string Information { get; set; }

        [JsonProperty("Accommodation")]
        public string Accommodation { get; set; }

        [JsonProperty("ItineraryNotes")]
        public string ItineraryNotes { get; set; }

        [JsonProperty("VoucherNotes")]
        public string VoucherNotes { get; set; }

        [JsonProperty("Details")]
        public TourDetails Details { get; set; }

        [JsonProperty("Supplier")]
        public Supplier Supplier { get; set; }

        [JsonProperty("BookingInfo")]
        public BookingStatus BookingStatus { get; set; }

        [JsonIgnore]

        public string TourNameDescription
        {
            get
            {
                // Lowercases Description and checks three spellings, so "Tailor-Made Safari" maps
                // to the shared tailor-made label, while any other description is shown as it is.
                if (Description.ToLower().Contains("tailormade") || Description.ToLower().Contains("tailor-made") || Description.ToLower().Contains("tailor made"))
                {
                    return AppResources.TailorMadeTourStartLabel;
                }

                return Description;
            }
        }

        [JsonIgnore]
        public string NoOfTourNightsLabel
        {
            get
            {
                // Only a count of exactly one takes the singular label, so Nights of 0 and 5 both
                // take the plural one, giving for example "5" followed by
                // MoreThanOneNightTourLabel.
                if (Nights == 1)
                {
                    return $"{Nights}{AppResources.OneNightTourLabel}";
                }

                return $"{Nights}{AppResources.MoreThanOneNightTourLabel}";
            }
        }

        [JsonIgnore]
        public string NoOfNightsLabel
        {
            get
            {
                // Same rule as NoOfTourNightsLabel, using the general night labels.
                if (Nights == 1)
                {
                    return $"{Nights}{AppResources.OneNightLabel}";
                }

                return $"{Nights}{AppResources.MoreThanOneNightLabel}";
            }
        }

        [JsonIgnore]
        public string Tickets
        {
            get
            {
                // A single passenger object counts as one ticket and a passenger array counts as
                // its length, so three entries give "3"; with neither set, the result is empty.
                if (Passenger.PassengerClass != null)
                {
                    return "1";
                }

                if (Passenger.PassengerArray != null)
                {
                    return (Passenger.PassengerArray.Count).ToString();
                }

                return string.Empty;
            }
        }

        [JsonIgnore]
        public string RateTypeDescription
        {
            get
            {
                // A null RateType yields just the label, since string concatenation treats null as
                // empty.
                return AppResources.TourRateTypeLabel + RateType;
            }
        }

        [JsonIgnore]
        public string FormattedItineraryNotes
        {
            get
            {
                // Blank notes return null; otherwise only the exact "<br />" tag becomes a line
                // break, so other spellings such as "<br>" stay in the text.
                if (string.IsNullOrWhiteSpace(ItineraryNotes))
                    return null;
                else
                    return ItineraryNotes.Replace("<br />", Environment.NewLine);
            }
        }
    }
}
