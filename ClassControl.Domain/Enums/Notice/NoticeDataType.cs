/*
 * Notice content node kinds; UNKNOWN is last at 7, so the default is Paragraph.
 */
namespace ClassControl.Domain.Enums.Notice;

public enum NoticeDataType
{
    Paragraph,
    Text,
    LinkPreview,
    HardBreak,
    OrderedList,
    BulletList,
    ListItem,
    UNKNOWN
}
