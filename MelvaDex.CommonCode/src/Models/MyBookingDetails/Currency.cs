using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Globalization;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Holds the available currencies from the API.
    /// </summary>
    public partial class Currency : BindableBase {
        // Constants
        private const string Tag = "Currency - ";

        [JsonProperty("name")]
        /// <summary>
        /// Represents the currency name.
        /// </summary>
        public string Name { get; set; }

        [JsonProperty("rate")]
        /// <summary>
        /// Represents the currency rate per GBP pound.
        /// </summary>
        public double Rate { get; set; }

        [JsonProperty("lastUpdated")]
        /// <summary>
        /// Represents the currency date and time last updated.
        /// </summary>
        public string LastUpdated { get; set; }

        [JsonProperty("currencyCode")]
        /// <summary>
        /// Represents the currency code.
        /// </summary>
        public string CurrencyCode { get; set; }

        // LastUpdated in DateTime.
        [JsonIgnore]
        public DateTime LastUpdatedDateObj {
            // The result of TryParse is ignored; when parsing fails or LastUpdated is null, the
            // out value is default(DateTime), which equals DateTime.MinValue.
            get {
                try {
                    DateTime lastUpdated;
                    // Invariant culture means the text is parsed the same way whatever the device
                    // locale is.
                    DateTime.TryParse(LastUpdated, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastUpdated);
                    return lastUpdated;
                } catch (Exception) {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// The only setter that raises change notification, so a flag set after load updates bound
        /// views.
        /// </summary>
        private string m_flagIconSource;
        [JsonIgnore]
        /// <summary>
        /// Represents the flag icon source per currency code.
        /// </summary>
        public string FlagIconSource {
            get => m_flagIconSource;
            set => SetProperty(ref m_flagIconSource, value);
        }
    }

    /// <summary>
    /// Represents the currency element.
    /// </summary>
    public partial class CurrencyElement {
        [JsonProperty("Code")]
        /// <summary>
        /// Represents the currency code.
        /// </summary>
        public string Code { get; set; }

        [JsonProperty("Symbol")]
        /// <summary>
        /// Represents the currency symbol.
        /// </summary>
        public string Symbol { get; set; }
    }
}
