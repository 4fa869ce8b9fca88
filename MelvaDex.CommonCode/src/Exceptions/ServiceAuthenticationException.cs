using System;

namespace MelvaDex.CommonCode.Exceptions
{
    /// <summary>
    /// Thrown when the service rejects the access token, so the caller can refresh it or log out.
    /// </summary>
    public class ServiceAuthenticationException : Exception
    {
        public ServiceAuthenticationException() : base("The service did not accept the access token.")
        {
        }
    }
}
