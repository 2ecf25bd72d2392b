namespace ClassControl.Domain.Enums;

public enum UpdatePhase
{
    Staging,
    Installing
}
