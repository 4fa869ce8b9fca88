/*
 * Declares the account operations the app needs from a backend, plus named numeric codes for
 * account, email and booking outcomes. Several calls identify a traveller by short booking
 * reference, first name and surname instead of a username and password. Most calls return only a
 * bool, so the return value tells callers whether the call succeeded and nothing more.
 */
using MelvaDex.CommonCode.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelvaDex.VelvaRex.DataServices
{
    public interface IAccountDataService
    {
        Task<User> IdentifyUserAsync(
            string shortBookingRef, 
            string firstName, 
            string surname);
        Task<bool> CreateAccountAsync(string shortBookingRef, 
            string firstName, 
            string surname, 
            string username, 
            string password);
        Task<bool> DeleteAccountAsync(string password);
        Task<bool> VerifyAccountAsync(string verificationCode);
        Task<bool> RequestVerificationCodeAsync();
        Task<bool> VerificationStatusAsync();
        Task<bool> ResendVerificationEmailAsync();
        Task<bool> IsUsernameAvailableAsync(string username);
        Task<bool> ChangeUsernameAsync(
            string username, 
            string password, 
            string proposedUsername);
        Task<bool> UsernameReminderAsync(
            string shortBookingRef, 
            string firstname, 
            string surname);
        Task<bool> RequestResetPasswordAsync(string username);
        /// <summary>
        /// Overload that starts a password reset from booking details rather than from a username.
        /// </summary>
        Task<bool> RequestResetPasswordAsync(
            string shortBookingRef, 
            string firstname, 
            string surname);
        Task<bool> ResetPasswordAsync(
            string username, 
            string authorizationCode, 
            string newPassword);
        Task<bool> ChangePasswordAsync(
            string password, 
            string newPassword);
        Task<Account> GetAccountAsync();
        Task<bool> HideCancelledBookings();
        Task<bool> UnhideCancelledBookings();
        Task<bool> SuppressSharedData();
        Task<bool> UnsuppressSharedData();
        /// <summary>
        /// globalLogout is false when callers omit it.
        /// </summary>
        Task<bool> Logout(bool globalLogout = false);
        Task<bool> UnlockAppAsync(string username, string password);
        /// <summary>
        /// Overload without a username argument.
        /// </summary>
        Task<bool> UnlockAppAsync(string password);

        Task<bool> LinkAccountAsync(
            string shortBookingRef, 
            string firstName, 
            string surname);
        /// <summary>
        /// Unlinking takes numeric login ids, while linking takes booking details.
        /// </summary>
        Task<bool> UnlinkAccountAsync(long linkeeLoginId);
        Task<bool> UnlinkFromThirdPartyAccountAsync(long linkerLoginId);

        Task<IList<LinkedAccount>> GetLinkedAccountsAsync();
    }

    /// <summary>
    /// Each member has an explicit value, grouped in ranges starting at 1000, 2500 and 3000. Casts
    /// between int and this enum depend on these exact numbers, so renumbering a member changes
    /// which number maps to which name.
    /// </summary>
    public enum InternalStatusCode
    {
        InvalidUsernameOrPassword = 1004,
        EmailAddressNotUnique = 1005,
        AccountNoLongerActive = 1006,
        EmailAddressDoesNotExistPreventAccCreation = 1007,
        EmailAddressDoesNotExistAllowLogin = 1008,

        VerificationCodeObscuredEmail = 2501,
        UsernameReminderObscuredEmail = 2502,
        PasswordResetCodeObscuredEmail = 2503,

        NoBookingFoundMatchingSuppliedDetails = 3001,
        NoCurrentBookings = 3006
    }
}
