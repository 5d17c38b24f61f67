using System;

namespace Education.Exceptions
{
    /// <summary>
    /// The app's configuration (e.g. the server address) is missing or invalid.
    /// </summary>
    public class esConfigException : Exception
    {
        public esConfigException(string message) : base(message) { }
    }

    /// <summary>
    /// No signed-in user or no valid token is available.
    /// </summary>
    public class esUnauthorizedAccessException : Exception
    {
        public esUnauthorizedAccessException(string message) : base(message) { }
    }

    /// <summary>
    /// The server could not be reached.
    /// </summary>
    public class esServerNotFoundException : Exception
    {
        public esServerNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A web-service call did not complete; the inner exception tells why (timeout, network).
    /// </summary>
    public class esWsCallException : Exception
    {
        public esWsCallException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The web service answered with an error; the inner HttpRequestException carries
    /// "status (reason)", e.g. "500 (Internal Server Error)".
    /// </summary>
    public class esWsResponseException : Exception
    {
        public esWsResponseException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The server refused the user name or password.
    /// </summary>
    public class esNotValidLoginDataException : Exception
    {
        public esNotValidLoginDataException(string message) : base(message) { }
    }

    public class esInvalidVersionException : Exception
    {
    }

    public class esMissingLicenseException : Exception
    {
    }

    /// <summary>
    /// An error that is not to be shown to the user.
    /// </summary>
    public class IgnoreException : Exception
    {
    }
}
