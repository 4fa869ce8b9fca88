/*
 * Wraps Xamarin.Essentials Preferences in typed static properties, grouped into account, booking,
 * device and developer settings. Each key is the property's own name through nameof. Renaming a
 * property therefore changes its key, so a value stored under the old name is no longer found and
 * the default is read. Every get and set goes to the platform store; this class keeps no copy, so
 * all callers see the same value.
 */
using Xamarin.Essentials;

namespace MelvaDex.CommonCode.Helpers
{
    /// <summary>
    /// App settings kept in the device preferences, so they survive a restart. Every property reads
    /// and writes its own key; a key never written gives the default shown here.
    /// </summary>
    public static class Settings
    {
        #region Account

        public static long LoginId
        {
            // The long overload of Get keeps the full 64-bit range, and a key never written reads
            // as 0.
            get => Preferences.Get(nameof(LoginId), 0L);
            set => Preferences.Set(nameof(LoginId), value);
        }

        public static string Username
        {
            get => Preferences.Get(nameof(Username), string.Empty);
            set => Preferences.Set(nameof(Username), value);
        }

        /// <summary>
        /// Unset token strings read as empty, not null, so a null check alone would miss the unset
        /// case.
        /// </summary>
        public static string AccessToken
        {
            get => Preferences.Get(nameof(AccessToken), string.Empty);
            set => Preferences.Set(nameof(AccessToken), value);
        }

        public static string TokenType
        {
            get => Preferences.Get(nameof(TokenType), string.Empty);
            set => Preferences.Set(nameof(TokenType), value);
        }

        public static string RefreshToken
        {
            get => Preferences.Get(nameof(RefreshToken), string.Empty);
            set => Preferences.Set(nameof(RefreshToken), value);
        }

        /// <summary>
        /// Stored apart from AccessToken; this class does not derive one from the other.
        /// </summary>
        public static bool IsLoggedIn
        {
            get => Preferences.Get(nameof(IsLoggedIn), false);
            set => Preferences.Set(nameof(IsLoggedIn), value);
        }

        public static bool IsVerified
        {
            get => Preferences.Get(nameof(IsVerified), false);
            set => Preferences.Set(nameof(IsVerified), value);
        }

        public static bool IsFingerprintAuthEnabled
        {
            get => Preferences.Get(nameof(IsFingerprintAuthEnabled), false);
            set => Preferences.Set(nameof(IsFingerprintAuthEnabled), value);
        }

        #endregion

        #region Bookings

        /// <summary>
        /// Empty while no booking reference has been stored.
        /// </summary>
        public static string CurrentContactShortBookingRef
        {
            get => Preferences.Get(nameof(CurrentContactShortBookingRef), string.Empty);
            set => Preferences.Set(nameof(CurrentContactShortBookingRef), value);
        }

        public static bool HasManuallyAddedBookings
        {
            get => Preferences.Get(nameof(HasManuallyAddedBookings), false);
            set => Preferences.Set(nameof(HasManuallyAddedBookings), value);
        }

        /// <summary>
        /// Stored separately from HasManuallyAddedBookings, so both flags can be true at once.
        /// </summary>
        public static bool HasAccountBookings
        {
            get => Preferences.Get(nameof(HasAccountBookings), false);
            set => Preferences.Set(nameof(HasAccountBookings), value);
        }

        public static bool HasLoginFromSettingsPageViaMyBookingsHomePage
        {
            get => Preferences.Get(nameof(HasLoginFromSettingsPageViaMyBookingsHomePage), false);
            set => Preferences.Set(nameof(HasLoginFromSettingsPageViaMyBookingsHomePage), value);
        }

        public static bool HasLoginFromAddBookingPageViaMyBookingsHomePage
        {
            get => Preferences.Get(nameof(HasLoginFromAddBookingPageViaMyBookingsHomePage), false);
            set => Preferences.Set(nameof(HasLoginFromAddBookingPageViaMyBookingsHomePage), value);
        }

        public static bool IsOnNoBookingsPage
        {
            get => Preferences.Get(nameof(IsOnNoBookingsPage), false);
            set => Preferences.Set(nameof(IsOnNoBookingsPage), value);
        }

        #endregion

        #region Device

        public static string OperatingSystem
        {
            get => Preferences.Get(nameof(OperatingSystem), string.Empty);
            set => Preferences.Set(nameof(OperatingSystem), value);
        }

        public static string DeviceType
        {
            get => Preferences.Get(nameof(DeviceType), string.Empty);
            set => Preferences.Set(nameof(DeviceType), value);
        }

        /// <summary>
        /// Reads 0 until a value is written, so anything scaled by it before then comes out as 0.
        /// </summary>
        public static double CurrentScreenDensity
        {
            get => Preferences.Get(nameof(CurrentScreenDensity), 0d);
            set => Preferences.Set(nameof(CurrentScreenDensity), value);
        }

        #endregion

        #region Developer settings

        /// <summary>
        /// Off by default, so the app talks to the production backend.
        /// </summary>
        public static bool UseDevEnvironment
        {
            get => Preferences.Get(nameof(UseDevEnvironment), false);
            set => Preferences.Set(nameof(UseDevEnvironment), value);
        }

        /// <summary>
        /// In the dev environment, sends requests to AltServerIpAddress with AltServerHostHeader as
        /// the Host header instead of the dev tunnel.
        /// </summary>
        public static bool UseAltServer
        {
            get => Preferences.Get(nameof(UseAltServer), false);
            set => Preferences.Set(nameof(UseAltServer), value);
        }

        /// <summary>
        /// Written on its own, not computed from whether the two alt-server strings below are
        /// empty.
        /// </summary>
        public static bool IsAltServerDetailsAvailable
        {
            get => Preferences.Get(nameof(IsAltServerDetailsAvailable), false);
            set => Preferences.Set(nameof(IsAltServerDetailsAvailable), value);
        }

        /// <summary>
        /// Host and port without the scheme, e.g. "127.0.0.1:5443".
        /// </summary>
        public static string AltServerIpAddress
        {
            get => Preferences.Get(nameof(AltServerIpAddress), string.Empty);
            set => Preferences.Set(nameof(AltServerIpAddress), value);
        }

        /// <summary>
        /// Empty by default, like AltServerIpAddress.
        /// </summary>
        public static string AltServerHostHeader
        {
            get => Preferences.Get(nameof(AltServerHostHeader), string.Empty);
            set => Preferences.Set(nameof(AltServerHostHeader), value);
        }

        #endregion
    }
}
