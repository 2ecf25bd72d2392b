namespace ClassControl.Domain.Enums;

public enum DataChangeType
{
    Added,
    Updated,
    Removed,
    Cleared
}
