namespace De.DorraRo
{
    /// <summary>
    /// An entity that signs in with credentials: a password from which a salted server and client
    /// secret are made.
    /// </summary>
    public interface IRecognizeCredentials
    {
        string Password { get; set; }

        byte[] ServerAuthenticationSalt { get; set; }

        byte[] ServerAuthenticationSecret { get; set; }

        byte[] ClientAuthenticationSalt { get; set; }

        byte[] ClientAuthenticationSecret { get; set; }
    }
}
