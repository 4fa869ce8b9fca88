using System;
using Newtonsoft.Json;
using MelvaDex.CommonCode.Resources;
using Xamarin.Forms;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the booking days available for a booking.
    /// </summary>
    public partial class Day {
        [JsonProperty("Number")]
        /// <summary>
        /// Represents the day number of the booking.
        /// </summary>
        public long Number { get; set; }

        [JsonProperty("Header")]
        /// <summary>
        /// Represents the day header.
        /// </summary>
        public string Header { get; set; }

        [JsonProperty("Description")]
        /// <summary>
        /// Represents the day description.
        /// </summary>
        public string Description { get; set; }

        [JsonProperty("Image")]
        /// <summary>
        /// Represents the day image.
        /// </summary>
        public Uri Image { get; set; }

        [JsonProperty("Hotels")]
        /// <summary>
        /// Represents the available hotels in the booking day.
        /// </summary>
        public Hotels Hotels { get; set; }

        [JsonIgnore]
        public bool IsNonTourDay { get; set; }

        [JsonIgnore]
        /// <summary>
        /// Represents the day header, e.g. DAY 1: Sydney.
        /// </summary>
        public string DayHeader {
            get => AppResources.DayLabel + Number + ": " + Header;
        }

        [JsonIgnore]
        /// <summary>
        /// Represents tour day date.
        /// </summary>
        public DateTime TourDayDate { get; set; }

        [JsonIgnore]
        /// <summary>
        /// Represents tour day date.
        /// </summary>
        public string TourDayDateHeader { get => AppResources.DayLabel + Number + ": " + TourDayDate.ToString("ddd dd MMMM"); }

        [JsonIgnore]
        /// <summary>
        /// Represents the tour day without the description.
        /// </summary>
        public string TourDay { get => AppResources.DayLabel.ToUpper() + Number; }

        [JsonIgnore]
        public bool IsLastTourDay { get; set; }

        [JsonIgnore]
        public bool HasOnlyStandardRateAccommodation { get; set; }
    }
}
