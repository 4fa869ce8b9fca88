using MelvaDex.CommonCode.Models;
using Prism.Events;

namespace MelvaDex.CommonCode.Events
{
    #region Account

    public class LoggedInEvent : PubSubEvent { }

    public class LoggedOutEvent : PubSubEvent { }

    /// <summary>
    /// Carries the error description returned by the identity service.
    /// </summary>
    public class InvalidCredentialsEvent : PubSubEvent<string> { }

    public class UserHasLinkedOrUnlinkedAccount : PubSubEvent { }

    public class NextButtonSuccessEvent : PubSubEvent { }

    public class DialogOpenedEvent : PubSubEvent { }

    #endregion

    #region Bookings

    public class AddBookingEvent : PubSubEvent<Booking> { }

    public class AllNonAccountBookingsDeletedEvent : PubSubEvent { }

    public class HasManuallyAddedBookingsEvent : PubSubEvent<bool> { }

    public class UserUpdatedBookingListEvent : PubSubEvent { }

    #endregion

    #region Settings

    public class UserToggledHideCancelledBookingsSettingEvent : PubSubEvent { }

    public class UserToggledUseDevEnvironmentSettingEvent : PubSubEvent { }

    #endregion

    #region App lifecycle and notifications

    /// <summary>
    /// Carries the title of the page shown when the app went to sleep.
    /// </summary>
    public class AppSleepEvent : PubSubEvent<string> { }

    /// <summary>
    /// Carries the title of the page shown when the app resumed.
    /// </summary>
    public class AppResumeEvent : PubSubEvent<string> { }

    public class ForegroundPushNotificationEvent : PubSubEvent<NotificationContent> { }

    public class LocalNotificationEvent : PubSubEvent<NotificationContent> { }

    #endregion
}
