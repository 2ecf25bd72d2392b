/*
 * Maps room records from JSON and the wrapper list sent under "rooms"; most fields are nullable
 * and filled by deserialization. IsActive lowercases Status before comparing, so "Active" or
 * "ACTIVE" counts as active and a null Status gives false.
 */
using System.Collections.Generic;
using System;
using System.Text.Json.Serialization;

namespace ClassControl.Domain.Models
{
    public class Room
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("teacher")]
        public string? Teacher { get; set; }

        [JsonPropertyName("icon")]
        public string? Icon { get; set; }

        /// <summary>
        /// Marked JsonIgnore, so it is never read from or written to JSON and stays null after
        /// deserialization until assigned.
        /// </summary>
        [JsonIgnore]
        public string? IconGradient { get; set; }

        /// <summary>
        /// Also ignored by JSON, so it is null after deserialization until assigned.
        /// </summary>
        [JsonIgnore]
        public string? IconBgColor { get; set; }

        [JsonPropertyName("livekitRoom")]
        public string? LivekitRoom { get; set; }

        /// <summary>
        /// System.Text.Json expects an ISO 8601 date string here; a missing field leaves it null.
        /// </summary>
        [JsonPropertyName("createdAt")]
        public DateTime? CreatedAt { get; set; }

        [JsonPropertyName("updatedAt")]
        public DateTime? UpdatedAt { get; set; }

        [JsonPropertyName("participatingStudents")]
        public List<User>? ParticipatingStudents { get; set; }

        [JsonPropertyName("participationCode")]
        public string? ParticipationCode { get; set; }

        [JsonPropertyName("classMaterial")]
        public string? ClassMaterial { get; set; }

        [JsonPropertyName("classNotice")]
        public string? ClassNotice { get; set; }

        [JsonPropertyName("invitationLink")]
        public string? InvitationLink { get; set; }

        
        /// <summary>
        /// Gets whether this class is currently active.
        /// </summary>
        [JsonIgnore]
        public bool IsActive => Status?.ToLower() == "active";

        /// <summary>
        /// Ignored by JSON, so it is zero after deserialization until assigned.
        /// </summary>
        [JsonIgnore]
        public int DisplayOrder { get; set; }
    }

    public class RoomsResponse
    {
        /// <summary>
        /// Null rather than empty when the payload has no "rooms" key.
        /// </summary>
        [JsonPropertyName("rooms")]
        public List<Room>? Rooms { get; set; }
    }
}
