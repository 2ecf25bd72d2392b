namespace ClassControl.Domain.Enums;

public enum DataChangeType
{
    Added,
    Updated,
    Removed,
    Cleared,

    // Names the UI uses for the members above
    Update = Updated,
    Changed = Updated,
    Clear = Cleared
}
