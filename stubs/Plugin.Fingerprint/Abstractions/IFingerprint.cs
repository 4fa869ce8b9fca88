// Stand-in for Plugin.Fingerprint.Abstractions (v2 API): the biometric service and its request/result types.
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Fingerprint.Abstractions
{
    /// <summary>
    /// Only two states here; the library also reports others, such as NoPermission and
    /// NoFingerprint.
    /// </summary>
    public enum FingerprintAvailability
    {
        Available,
        NoSensor
    }

    public enum AuthenticationType
    {
        Fingerprint,
        Face
    }

    /// <summary>
    /// The library's status also has values such as Canceled and TooManyAttempts.
    /// </summary>
    public enum FingerprintAuthenticationResultStatus
    {
        Succeeded,
        Failed
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            this.Title = title;
            this.Reason = reason;
        }

        public string Title { get; }

        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }

        public bool Authenticated => this.Status == FingerprintAuthenticationResultStatus.Succeeded;
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);

        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);

        Task<AuthenticationType> GetAuthenticationTypeAsync();

        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}
