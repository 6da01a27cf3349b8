namespace GalmeTro.Shared;

public static class UzakSabit
{
    /// <summary>
    /// Shared constant, so both ends compile against the same version string.
    /// </summary>
    public const string Surum = "1.0.0";
    public const string HubYolu = "/uzakhub";
}
