/*
 * Reads a JSON array of notice content nodes into typed objects by looking at each node's "type"
 * field, and writes them back using each object's runtime type. Unrecognised or untyped nodes
 * become plain base content, so the result keeps one entry per input element.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using ClassControl.Domain.Enums.Notice;

namespace ClassControl.Domain.Models.Notice
{
    public class NoticeContentArrayConverter : JsonConverter<NoticeBaseContent[]>
    {
        public override NoticeBaseContent[] Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            // Buffers the whole value so each element can be inspected, then deserialized again.
            using var doc = JsonDocument.ParseValue(ref reader);
            var root = doc.RootElement;

            // Any non-array value, such as an object or a string, yields an empty array instead of
            // an error.
            if (root.ValueKind != JsonValueKind.Array)
                return Array.Empty<NoticeBaseContent>();

            var items = new List<NoticeBaseContent>();

            foreach (var element in root.EnumerateArray())
            {
                if (!element.TryGetProperty("type", out var typeProp))
                {
                    items.Add(new NoticeBaseContent());
                    continue;
                }

                var typeString = typeProp.GetString();
                // Matches case-insensitively, so "paragraph" maps to Paragraph; a null or unknown
                // name becomes UNKNOWN.
                var dataType = Enum.TryParse<NoticeDataType>(typeString, true, out var parsed)
                    ? parsed
                    : NoticeDataType.UNKNOWN;

                // Each known kind is deserialized into its own subclass with the same options; a
                // null result is replaced by an empty instance of that subclass.
                NoticeBaseContent res = dataType switch
                {
                    NoticeDataType.Paragraph => element.Deserialize<NoticeParagraphContent>(options) ?? new NoticeParagraphContent(),
                    NoticeDataType.Text => element.Deserialize<NoticeTextContent>(options) ?? new NoticeTextContent(),
                    NoticeDataType.HardBreak => element.Deserialize<NoticeHardBreakContent>(options) ?? new NoticeHardBreakContent(),
                    NoticeDataType.BulletList => element.Deserialize<NoticeBulletListContent>(options) ?? new NoticeBulletListContent(),
                    NoticeDataType.OrderedList => element.Deserialize<NoticeOrderedListContent>(options) ?? new NoticeOrderedListContent(),
                    NoticeDataType.ListItem => element.Deserialize<NoticeListItemContent>(options) ?? new NoticeListItemContent(),
                    NoticeDataType.LinkPreview => element.Deserialize<NoticeLinkPreview>(options) ?? new NoticeLinkPreview(),
                    _ => new NoticeBaseContent()
                };

                items.Add(res);
            }

            return items.ToArray();
        }

        public override void Write(
            Utf8JsonWriter writer,
            NoticeBaseContent[] value,
            JsonSerializerOptions options)
        {
            writer.WriteStartArray();

            // Passing the runtime type writes the subclass's own fields, not just those of the
            // base class.
            foreach (var v in value)
                JsonSerializer.Serialize(writer, v, v.GetType(), options);

            writer.WriteEndArray();
        }
    }
}
