using System;

using De.DorraRo;

namespace De.Lantavo.Client.Common
{
  class LantavoAddressUriFactory : ILantavoAddressUriFactory
  {
    /// <summary>
    /// We need to append the service version to the URI
    /// </summary>
    private const string ServiceVersion = "1.0.0.0";

    #region Implementation Of ILantavoAddressUriFactory

    /// <summary>
    /// Creates the address uri.
    /// </summary>
    /// <param name="setting">The connection settings.</param>
    /// <returns>
    /// The uri which was calculated based on incoming connection/transport type and host info...
    /// </returns>
    public System.Uri CreateAddressFor(ILantavoClientConnectionSettingReadOnly setting)
    {
      System.Uri result = null;

      // A null setting yields a null URI.
      if (setting != null)
      {
        // This will be set depending on the settings content!
        string format = null;

        // Offline takes precedence over ClientConnectionType and ignores host and port.
        if (setting.WorkingOffline)
        {
          // we couldn't find the type offset we have to work offline that means we have to take pipes...
          format = "net.pipe://localhost/LantavoServiceOffline/{0}";
        }
        else
        {
          switch (setting.ClientConnectionType)
          {
            // Online the automatic type connects as net.tcp.
            case LantavoClientConnectionType.OnlineOfflineAuto:
            case LantavoClientConnectionType.NetTcp:
              // A host containing ':', as an IPv6 literal does, is bracketed.
              if (setting.ServerHost.Contains(":"))
              {
                //  for net.tcp, the host name MUST be bracketed
                format = "net.tcp://[{1}]:{2}/LantavoServiceTcp/{0}";
                break;
              }
              format = "net.tcp://{1}:{2}/LantavoServiceTcp/{0}";
              break;
            case LantavoClientConnectionType.Pipes:
              format = "net.pipe://localhost/LantavoServicePipes/{0}";
              break;
          }
        }

        // Unhandled types such as Invalid, and strings Uri rejects, are traced and return null
        // rather than throwing.
        if (format == null)
        {
          LantavoTracer.TraceError("The client connection type {0} could not be handled (WorkingOffline={1}).", setting.ClientConnectionType, setting.WorkingOffline);
        }
        else
        {
          string url = format.InvariantGuardedFormat(ServiceVersion, setting.ServerHost, setting.ServerPort);

          try
          {
            result = new Uri(url);
          }
          catch (Exception ex)
          {
            LantavoTracer.TraceExceptionMessageAndType(ex, "URI-string: {0}", url);
          }
        }
      }
      return result;
    }

    #endregion
  }
}
