using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MelvaDex.CommonCode.Helpers;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the HotelStart information in the booking.
    /// </summary>
    public partial class HotelStart : HotelProductBase {

        [JsonProperty("Type")]
        /// <summary>
        /// Represents the type of property, e.g. Fixed Hotel.
        /// </summary>
        public string Type { get; set; }

        [JsonProperty("PropertyType")]
        /// <summary>
        /// Represents the type of product, e.g. Hotel.
        /// </summary>
        public string PropertyType { get; set; }

        /// <summary>
        /// Has no summary; stored as read from the JSON.
        /// </summary>
        [JsonProperty("Id")]
        public long Id { get; set; }

        [JsonProperty("CheckIn")]
        /// <summary>
        /// Represents the check in time at the hotel.
        /// </summary>
        public string CheckIn { get; set; }

        [JsonProperty("CheckOut")]
        /// <summary>
        /// Represents the check out time at the hotel.
        /// </summary>
        public string CheckOut { get; set; }

        [JsonProperty("Address")]
        /// <summary>
        /// Represents the complex class containing the hotel first line of address.
        /// </summary>
        public Address Address { get; set; }

        [JsonProperty("Latitude")]
        /// <summary>
        /// Represents the hotel map latitude.
        /// </summary>
        public double? Latitude { get; set; }

        [JsonProperty("Longitude")]
        /// <summary>
        /// Represents the hotel map longitude.
        /// </summary>
        public double? Longitude { get; set; }

        [JsonProperty("StarRating")]
        /// <summary>
        /// Represents the hotel star rating.
        /// </summary>
        public long StarRating { get; set; }

        [JsonProperty("Image")]
        /// <summary>
        /// Represents the image URI of the hotel.
        /// </summary>
        public Uri Image { get; set; }

        [JsonProperty("Room")]
        /// <summary>
        /// Represents the hotel room.
        /// </summary>
        public TypeUnion<Room> Room { get; set; }

        [JsonProperty("FaxNumber")]
        /// <summary>
        /// Represents the complex fax number block.
        /// </summary>
        public TelephoneNumber FaxNumber { get; set; }

        [JsonIgnore]
        /// <summary>
        /// Represents the product label.
        /// </summary>
        public string ProductLabel { get => PropertyType.ToUpper(); }

        /// <summary>
        /// Returns the single room, or the first room of a list, or null when there is none.
        /// </summary>
        [JsonIgnore]
        public Room PrimaryRoom {
            get {
                if (Room.Type != null) {
                    // Non combinable hotel.
                    return Room.Type;
                } else if (Room.TypeArray != null && Room.TypeArray.Count > 0) {
                    // Combinable hotel.
                    return Room.TypeArray[0];
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// One night gives "1" followed by the singular label; 3 nights gives "3" followed by the
        /// plural label. With no room, it gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string NoOfNightsLabel {
            get {
                if (PrimaryRoom != null) {
                    if (PrimaryRoom.Nights == 1) {
                        return PrimaryRoom.Nights.ToString() + AppResources.OneNightAccomodationLabel;
                    }

                    return PrimaryRoom?.Nights.ToString() + AppResources.MoreThanOneNightAccommodationLabel;
                }
                return string.Empty;
            }
        }

        [JsonIgnore]
        /// <summary>
        /// Represents the full address string concatenated
        /// from the AddressLine Union class.
        /// </summary>
        public string HotelAddressLabel {
            get {
                // Throws when Address is null. A list of lines is joined with ", "; an empty list
                // gives null.
                if (this.Address.AddressLine.String != null) {
                    return this.Address.AddressLine.String;
                }
                else if (this.Address.AddressLine.StringArray?.Count > 0) {
                    return string.Join(", ", this.Address.AddressLine.StringArray);
                }
                else {
                    return null;
                }
            }
        }

        [JsonIgnore]
        /// <summary>
        /// Represents a boolean value determining if the hotel is multi room.
        /// </summary>
        public bool IsMultiRoomHotel {
            get {
                if (Room.TypeArray?.Count > 0) {
                    // Combinable lodging.
                    return true;
                } else {
                    return false;
                }
            }
        }

        [JsonIgnore]
        public Room MyRoom {
            get {
                if (Room.Type != null) {
                    // Non combinable lodging.
                    return Room.Type;
                } else {
                    return null;
                }
            }
        }

        [JsonIgnore]
        public List<Room> Rooms {
            get {
                if (Room.TypeArray?.Count > 0) {
                    return Room.TypeArray;
                } else {
                    return null;
                }
            }
        }

        [JsonIgnore]
        public string TelephoneNumberLabel {
            // When TelephoneNumber is null, only the prefix label remains.
            get => AppResources.TelephonePrefixLabel + this.TelephoneNumber?.InternationalFormat;
        }

        [JsonIgnore]
        public string FaxNumberLabel {
            get => AppResources.FaxPrefixLabel + this.FaxNumber?.InternationalFormat;
        }

        [JsonIgnore]
        public string CheckInDescription {
            // Plain concatenation, so a null CheckIn leaves just the two labels.
            get => AppResources.FromLabel + CheckIn + AppResources.HoursLabel;
        }

        [JsonIgnore]
        public string CheckOutDescription {
            get => AppResources.ByLabel + CheckOut + AppResources.HoursLabel;
        }
    }
}
