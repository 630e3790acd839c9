namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// Why the shares of a host could not be listed.
    /// </summary>
    public enum LantavoNetworkShareError
    {
        /// <summary>No error.</summary>
        None,

        /// <summary>The system cannot list network shares.</summary>
        SystemNotSupported,

        /// <summary>The host was not found.</summary>
        HostNotFound,

        /// <summary>The host name is not valid.</summary>
        InvalidHostName,

        /// <summary>Access to the host was denied.</summary>
        AccessDenied,

        /// <summary>Any other error.</summary>
        GeneralError,
    }
}
