/*
 * Maps a user record from JSON and builds a display name from it. A nickname may arrive under
 * "nickName" or "nickname"; both properties share the one nickname value, and GetName uses it for
 * classroom accounts or joins first and last name for the rest.
 */
using System;
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models
{
    public class User
    {
        /* id */
        [JsonPropertyName("saUserId")]
        public string? SaUserId { get; set; }

        /* id */
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        /* email */
        [JsonPropertyName("email")]
        public string? Email { get; set; }

        /* first name */
        [JsonPropertyName("firstName")]
        public string? FirstName { get; set; }

        /* last name */
        [JsonPropertyName("lastName")]
        public string? lastName { get; set; }

        /* profile pic url */
        [JsonPropertyName("profilePicUrl")]
        public string? profilePicUrl { get; set; }

        /* org id */
        [JsonPropertyName("orgId")]
        public string? orgId { get; set; }

        /* role */
        [JsonPropertyName("role")]
        public string? role { get; set; }

        /* account type */
        [JsonPropertyName("accountType")]
        public string? AccountType { get; set; }

        /* nick name */
        [JsonPropertyName("nickName")]
        public string? nickname { get; set; }

        /// <summary>
        /// The setter writes nickname only while it is null or empty, so "nickName" wins: with
        /// "nickName":"A" and "nickname":"B", A is kept in either order.
        /// </summary>
        [JsonPropertyName("nickname")]
        public string? nicknameLower
        {
            get
            {
                return this.nickname;
            }
            set
            {
                if (string.IsNullOrEmpty(this.nickname))
                {
                    this.nickname = value;
                }
            }
        }

        /* method to retrieve name depending on account type */
        public string GetName()
        {
            // The match ignores case, so "Classroom" also takes this path; a missing nickname
            // yields an empty string.
            if (string.Equals(AccountType, "classroom", StringComparison.OrdinalIgnoreCase))
            {
                return this.nickname ?? string.Empty;
            }
            else
            {
                // Trim drops the stray space when a part is missing: "Kim" with a null lastName
                // gives "Kim", and both null give an empty string.
                return $"{FirstName} {lastName}".Trim();
            }
        }
    }
}
