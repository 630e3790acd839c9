using De.DorraRo;

namespace De.Lantavo.Server
{
    public interface ILantavoAuthenticationService<T> where T : IRecognizeCredentials
    {
        /// <summary>
        /// validates the given credentials
        /// returns a object if the credentials are correct
        /// otherwise null
        /// </summary>
        /// <param name="credentials">Credentials to validate</param>
        /// <returns>Returns object if credentials are valid</returns>
        T Authenticate(ILantavoCredential credentials);

        /// <summary>
        /// creates new credentials for the given entity
        /// </summary>
        void CreateCredentials(T entity);

        /// <summary>
        /// Checks if the current entities, credentials are present in the system
        /// </summary>
        bool CheckCredentials(T entity);
    }
}
