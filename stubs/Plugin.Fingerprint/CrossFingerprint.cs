// Stand-in for Plugin.Fingerprint's CrossFingerprint: this phone has a fingerprint sensor, answered through the device console.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; set; } = new ConsoleFingerprint();
    }

    /// <summary>
    /// A fingerprint sensor whose prompt is the device console (see <see cref="FingerprintPrompt"/>).
    /// </summary>
    internal class ConsoleFingerprint : IFingerprint
    {
        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(true);
        }

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(FingerprintAvailability.Available);
        }

        public Task<AuthenticationType> GetAuthenticationTypeAsync()
        {
            return Task.FromResult(AuthenticationType.Fingerprint);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            return FingerprintPrompt.Ask(authRequestConfig.Reason);
        }
    }
}
