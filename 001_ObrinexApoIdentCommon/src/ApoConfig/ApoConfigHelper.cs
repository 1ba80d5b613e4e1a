namespace Obrinex.ApoIdentCommon.ApoConfig
{
  public static class ApoConfigHelper
  {
    /// <summary>
    /// Scans averaged into one acquisition with the standard head and with the insert head; an
    /// averaging count taken from the environment is capped at AVERAGE_INSERT.
    /// </summary>
    public const ushort AVERAGE_STANDARD = 32;
    public const ushort AVERAGE_INSERT = 64;
  }
}
