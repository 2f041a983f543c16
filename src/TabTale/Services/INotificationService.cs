/*
 * Contract for local device notifications. An implementation is initialised, then posts, schedules
 * or repeats notifications under integer ids the caller chooses, and those ids later cancel or
 * hide them. It also controls the enabled switch and the app badge number.
 */
using System;

namespace TabTale
{
    // Local device notifications (implemented by UTNotificationService).
    public interface INotificationService
    {
        bool Initialize();
        void PostNotification(string title, string text, int id, String notificationProfile = null);
        void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, String notificationProfile = null);
        /// <summary>
        /// After the first trigger time the notification repeats every intervalSeconds.
        /// </summary>
        void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, String notificationProfile = null);
        bool NotificationsEnabled();
        void SetNotificationsEnabled(bool enabled);
        void CancelNotification(int id);
        void HideNotification(int id);
        void CancelAllNotifications();
        void HideAllNotifications();
        bool IsInitialised { get; }
        int GetBadge();
        void SetBadge(int badgeNumber);
    }
}
