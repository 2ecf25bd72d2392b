using System;
using System.Text.Json.Serialization;
using ClassControl.Domain.Enums.Notice;

namespace ClassControl.Domain.Models.Notice
{
    /// <summary>
    /// Represents the base class for notice content.
    /// </summary>
    public class NoticeBaseContent
    {
        /// <summary>
        /// Kept as raw text so an unrecognised type still deserializes instead of failing the whole
        /// notice.
        /// </summary>
        [JsonPropertyName("type")]
        public string? TypeString { get; set; }

        /// <summary>
        /// Parsed on every read and case-insensitively; null or unknown text gives UNKNOWN, and
        /// JsonIgnore keeps "type" from being written twice.
        /// </summary>
        [JsonIgnore]
        public NoticeDataType Type =>
            Enum.TryParse<NoticeDataType>(TypeString, true, out var result)
                ? result
                : NoticeDataType.UNKNOWN;
    }

    /// <summary>
    /// Represents a paragraph within notice content.
    /// Inherits from NoticeBaseContent.
    /// </summary>
    public class NoticeParagraphContent : NoticeBaseContent
    {
        /// <summary>
        /// The array is declared with the base type, so without this converter every child would
        /// deserialize as NoticeBaseContent and lose subclass fields such as Attrs. The bullet list
        /// and list item subclasses add no members and differ only by type, and an ordered list
        /// without "start" keeps the default of 1.
        /// </summary>
        [JsonPropertyName("content")]
        [JsonConverter(typeof(NoticeContentArrayConverter))]
        public NoticeBaseContent[]? Content { get; set; }
    }

    /// <summary>
    /// Represents a bullet list within notice content.
    /// Inherits from NoticeParagraphContent.
    /// </summary>
    public class NoticeBulletListContent : NoticeParagraphContent
    {
        // Inherits all functionality from NoticeParagraphContent
        // This class is specifically for bullet lists (bulletList type)
    }

    /// <summary>
    /// Represents a list item within notice content.
    /// Inherits from NoticeParagraphContent.
    /// </summary>
    public class NoticeListItemContent : NoticeParagraphContent
    {
        // Inherits all functionality from NoticeParagraphContent
        // This class is specifically for list item (listItem type)
    }

    /// <summary>
    /// Represents an ordered list within notice content.
    /// Inherits from NoticeParagraphContent.
    /// </summary>
    public class NoticeOrderedListContent : NoticeParagraphContent
    {
        /// <summary>
        /// Gets or sets the attributes of the ordered list, such as the start number.
        /// </summary>
        [JsonPropertyName("attrs")]
        public NoticeOrderedListAttrs? Attrs { get; set; }
    }

    /// <summary>
    /// Represents attributes for an ordered list within notice content.
    /// </summary>
    public class NoticeOrderedListAttrs
    {
        /// <summary>
        /// Gets or sets the starting number for the ordered list.
        /// Defaults to 1.
        /// </summary>
        [JsonPropertyName("start")]
        public int Start { get; set; } = 1;
    }

    /// <summary>
    /// Represents a hard break within notice content.
    /// Inherits from NoticeBaseContent.
    /// </summary>
    public class NoticeHardBreakContent : NoticeBaseContent
    {
        // Inherits all functionality from NoticeBaseContent
        // This class is specifically for hard breaks (hardBreak type)
    }

    /// <summary>
    /// Represents a link preview within notice content.
    /// Inherits from NoticeBaseContent.
    /// </summary>
    public class NoticeLinkPreview : NoticeBaseContent
    {
        /// <summary>
        /// Uses the same "attrs" JSON name as the ordered list, but with a different attribute
        /// type.
        /// </summary>
        [JsonPropertyName("attrs")]
        public NoticeLinkPreviewAttrs? Attrs { get; set; }
    }

    /// <summary>
    /// Represents the base class for notice marks (text formatting).
    /// Contains common properties for all mark types like bold, italic, underline, and links.
    /// </summary>
    public class NoticeBaseMarks
    {
        /// <summary>
        /// Gets or sets the type of the mark (bold, italic, underline, link, etc.)
        /// </summary>
        [JsonPropertyName("type")]
        public string? TypeText { get; set; }

        /// <summary>
        /// Gets the mark type as an enum value, defaults to UNKNOWN if the text cannot be parsed.
        /// </summary>
        [JsonIgnore]
        public NoticeMarkType MarksType =>
            Enum.TryParse<NoticeMarkType>(TypeText, true, out var result)
                ? result
                : NoticeMarkType.UNKNOWN;

        /// <summary>
        /// Gets or sets the attributes of the mark, primarily used for link marks.
        /// </summary>
        [JsonPropertyName("attrs")]
        public NoticeLinkAttrs? Attrs { get; set; }
    }
}
