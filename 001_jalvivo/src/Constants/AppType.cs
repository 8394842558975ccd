namespace jalvivo.Constants
{
    /// <summary>
    /// The policy's app type, numbered as the server sends it in Score.AppType.
    /// </summary>
    public enum AppType { Standard, Advanced, Expiring }
}
