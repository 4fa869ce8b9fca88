/*
 * Holds a booking's phone, email and travel-manager details. It builds an intro sentence that
 * names either one or two managers.
 */
using MelvaDex.CommonCode.Resources;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class ContactDetails
    {
        [JsonProperty("telephoneNumber")]
        public TelephoneNumber TelephoneNumber { get; set; }

        [JsonProperty("emergencyTelephoneNumber")]
        public TelephoneNumber EmergencyTelephoneNumber { get; set; }

        [JsonProperty("telNumber")]
        public string TelNumber { get; set; }

        [JsonProperty("emergencyTelNumber")]
        public string EmergencyTelNumber { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("ownerBuddy")]
        public string OwnerBuddy { get; set; }

        [JsonProperty("ownerManager")]
        public string OwnerManager { get; set; }

        [JsonIgnore]
        public string TravelManagersIntro
        {
            get
            {
                // A non-blank OwnerBuddy wins first. For example, Owner "A" and OwnerBuddy "B"
                // give "A and B" followed by the two-manager label, whatever OwnerManager is.
                if (!string.IsNullOrWhiteSpace(OwnerBuddy))
                {
                    return Owner + " and " + OwnerBuddy + AppResources.TwoTravelManagersIntroLabel;
                }
                // With no buddy, the manager is named only when the strings differ. Owner "A" and
                // OwnerManager "C" give "A and C" plus the two-manager label. A null OwnerManager
                // with a non-null Owner also counts as different.
                if (Owner != OwnerManager)
                {
                    return Owner + " and " + OwnerManager + AppResources.TwoTravelManagersIntroLabel;
                }
                // Reached when Owner equals OwnerManager, including when both are null. Only the
                // owner is named, with the one-manager label.
                return Owner + AppResources.OneTravelManagerIntroLabel;
            }
        }

    }
}
