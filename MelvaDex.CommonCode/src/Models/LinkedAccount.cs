/*
 * Describes a link between two logins: who is linked and who made the link, the link time, and
 * whether it is verified or was made by the current user. Two computed full names join salutation,
 * first name and surname.
 */
using System;
using Newtonsoft.Json;

namespace MelvaDex.CommonCode.Models
{
    public class LinkedAccount
    {
        [JsonProperty("loginId")]
        public long LoginId { get; set; }

        [JsonProperty("linkedLoginId")]
        public long LinkedLoginId { get; set; }

        [JsonProperty("linkedDateTime")]
        public DateTimeOffset LinkedDateTime { get; set; }

        [JsonProperty("linkedSalutation")]
        public string LinkedSalutation { get; set; }

        [JsonProperty("linkedFirstName")]
        public string LinkedFirstName { get; set; }

        [JsonProperty("linkedSurname")]
        public string LinkedSurname { get; set; }

        [JsonProperty("linkedBySalutation")]
        public string LinkedBySalutation { get; set; }

        [JsonProperty("linkedByFirstName")]
        public string LinkedByFirstName { get; set; }

        [JsonProperty("linkedBySurname")]
        public string LinkedBySurname { get; set; }

        [JsonProperty("isVerified")]
        public bool IsVerified { get; set; }

        [JsonProperty("isLinkedByMe")]
        public bool IsLinkedByMe { get; set; }

        /// <summary>
        /// Joins the three parts with single spaces, and a null part becomes empty. A null
        /// salutation with "Ann" and "Lee" gives " Ann Lee", with a leading space.
        /// </summary>
        [JsonIgnore]
        public string LinkedFullName => LinkedSalutation + " " + LinkedFirstName + " " + LinkedSurname;
        /// <summary>
        /// JsonIgnore keeps both computed names out of serialization.
        /// </summary>
        [JsonIgnore]
        public string LinkedByFullName => LinkedBySalutation + " " + LinkedByFirstName + " " + LinkedBySurname;
    }
}
