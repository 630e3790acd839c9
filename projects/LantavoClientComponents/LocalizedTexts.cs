namespace De.Lantavo.Client.Common
{
  using De.DorraRo.Localization;

  /// <summary>
  /// The client library's texts, looked up by their names in the current culture.
  /// </summary>
  public static class LocalizedTexts
  {
    public static string ServerStatus_ClientNewer_Format => Get(nameof(ServerStatus_ClientNewer_Format), "Disconnected: the client (V {0}) is newer than the server.");

    public static string ServerStatus_Connecting_Format => Get(nameof(ServerStatus_Connecting_Format), "Connecting...");

    public static string ServerStatus_DefaultLogOffException_Format => Get(nameof(ServerStatus_DefaultLogOffException_Format), "Log off failed.");

    public static string ServerStatus_DefaultLogOnException_Format => Get(nameof(ServerStatus_DefaultLogOnException_Format), "Log on failed.");

    public static string ServerStatus_Disconnected_Format => Get(nameof(ServerStatus_Disconnected_Format), "Disconnected");

    public static string ServerStatus_LoggedOn_Format => Get(nameof(ServerStatus_LoggedOn_Format), "Connected: {0}");

    public static string ServerStatus_ServerNewer_Format => Get(nameof(ServerStatus_ServerNewer_Format), "Disconnected: the server (V {0}) is newer than the client.");

    /// <summary>
    /// The text of the name in the tuple (a status text of the connection controller), formatted with its values.
    /// </summary>
    public static string Format(System.Tuple<string, object[]> nameAndValues)
    {
      return nameAndValues == null ? null : string.Format((string)typeof(LocalizedTexts).GetProperty(nameAndValues.Item1).GetValue(null), nameAndValues.Item2 ?? new object[0]);
    }

    private static string Get(string key, string fallback)
    {
      return LantavoLocalization.GetLocalizedObject(null, key, fallback) as string ?? fallback;
    }
  }
}
