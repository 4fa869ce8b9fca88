// Host hook (no Plugin.Fingerprint counterpart): the device console answers the phone's fingerprint prompt.
using System;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    /// <summary>
    /// The fingerprint prompt shown as "fingerprint: REASON" until the host calls <see cref="Answer"/>.
    /// </summary>
    public static class FingerprintPrompt
    {
        #region Fields

        private static readonly object m_gate = new object();
        private static TaskCompletionSource<FingerprintAuthenticationResult> m_pending;

        #endregion

        #region Properties

        /// <summary>
        /// True while an authentication waits for its answer.
        /// </summary>
        public static bool IsPending
        {
            get
            {
                lock (m_gate)
                {
                    return m_pending != null;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Completes the pending authentication: Succeeded when <paramref name="succeeded"/>, else Failed.
        /// </summary>
        public static void Answer(bool succeeded)
        {
            TaskCompletionSource<FingerprintAuthenticationResult> pending;

            lock (m_gate)
            {
                pending = m_pending;
                m_pending = null;
            }

            pending?.TrySetResult(new FingerprintAuthenticationResult
            {
                Status = succeeded ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed
            });
        }

        internal static Task<FingerprintAuthenticationResult> Ask(string reason)
        {
            // A new prompt replaces one still showing, which then fails.
            Answer(false);

            var pending = new TaskCompletionSource<FingerprintAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);

            lock (m_gate)
            {
                m_pending = pending;
            }

            Console.WriteLine($"fingerprint: {reason}");

            return pending.Task;
        }

        #endregion
    }
}
