/*
 * Text marks in notice content; UNKNOWN is 4, so the default is Bold.
 */
namespace ClassControl.Domain.Enums.Notice;

public enum NoticeMarkType
{
    Bold,
    Italic,
    Underline,
    Link,
    UNKNOWN
}
