using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelvaDex.CommonCode.Models.MyBookingDetails {
    /// <summary>
    /// Represents the HotelEnd information in the booking.
    /// </summary>
    public partial class HotelEnd : HotelProductBase {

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

        [JsonProperty("CheckOut")]
        /// <summary>
        /// Represents the check out time at the hotel.
        /// </summary>
        public string CheckOut { get; set; }

        [JsonProperty("Room")]
        /// <summary>
        /// Represents the hotel room.
        /// </summary>
        public TypeUnion<Room> Room { get; set; }

        /// <summary>
        /// Throws when PropertyType is null.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Represents the product label.
        /// </summary>
        public string ProductLabel { get => PropertyType.ToUpper(); }

        [JsonIgnore]
        /// <summary>
        /// Represents a boolean value indicating if the hotel is a multi room.
        /// </summary>
        public bool IsMultiRoomHotel {
            get {
                // The ?. makes a missing list give false instead of throwing.
                if (Room.TypeArray?.Count > 0) {
                    // Combinable lodging.
                    return true;
                } else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns only the single-room form; for multi-room hotels, use Rooms instead.
        /// </summary>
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
                    // Combinable lodging.
                    return Room.TypeArray;
                } else {
                    return null;
                }
            }
        }
    }
}
