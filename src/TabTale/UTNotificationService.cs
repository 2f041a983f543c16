/*
 * Wraps a single UTNotifications manager so the app can post, schedule, repeat, cancel, hide and
 * enable local notifications and manage the icon badge. Initialize must succeed before the
 * manager's click and arrival events are wired up. When those events fire, each
 * ReceivedNotification is copied into a NotificationData and sent out through an injected signal.
 * Every other public method passes its arguments straight to the manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UTNotifications;

namespace TabTale
{
    public class UTNotificationService : INotificationService
    {
        private bool initialized = false;

        /// <summary>
        /// Taken from the manager's singleton when the service is constructed, so every instance of
        /// this service shares one manager.
        /// </summary>
        private UTNotifications.Manager manager = UTNotifications.Manager.Instance;

        /// <summary>
        /// Both signals are filled in by injection and must be set before the manager raises an
        /// event, or Dispatch runs on a null reference.
        /// </summary>
        [Inject]
        public NotificationClickedSignal notificationClickedSignal { get; set; }

        [Inject]
        public NotificationsReceivedSignal notificationsReceivedSignal { get; set; }

        public bool Initialize()
        {
            Debug.Log("UTNotificationService Initialize");

            bool retVal = manager.Initialize(false, 0, false);
            // The OR makes the flag sticky: a success followed by a failure leaves initialized
            // true, while this call still returns false.
            initialized |= retVal;

            // Because the flag is sticky, handlers are rebound even when this particular call
            // failed but an earlier one succeeded.
            if (initialized) {
                // Watch for notification responses.
                manager.OnNotificationClicked -= raiseNotificationClickedSignal;
                manager.OnNotificationsReceived -= raiseNotificationsReceivedSignal;
                manager.OnNotificationClicked += raiseNotificationClickedSignal;
                manager.OnNotificationsReceived += raiseNotificationsReceivedSignal;
            }

            return retVal;
        }

        /// <summary>
        /// Copies only id, title, text and userData; any other fields of the received notification
        /// are not passed on.
        /// </summary>
        private static NotificationData createNotificationData(ReceivedNotification notification)
        {
            NotificationData retVal = new NotificationData();
            retVal.id = notification.id;
            retVal.title = notification.title;
            retVal.text = notification.text;
            retVal.userData = notification.userData;
            return retVal;
        }

        void raiseNotificationClickedSignal(ReceivedNotification notification)
        {
            NotificationData data = createNotificationData(notification);
            notificationClickedSignal.Dispatch(data);
        }

        void raiseNotificationsReceivedSignal(IList<ReceivedNotification> notifications)
        {
            // An empty batch still dispatches, as an empty list.
            var notificationDatas = new List<NotificationData>(notifications.Count);
            foreach (ReceivedNotification notification in notifications) {
                notificationDatas.Add(createNotificationData(notification));
            }

            notificationsReceivedSignal.Dispatch(notificationDatas);
        }

        public void PostNotification(string title, string text, int id, String notificationProfile = null)
        {
			Debug.Log ("post notification - title=\"" + title + "\" text=\"" + text + "\" id=" + id);

			manager.PostLocalNotification(title, text, id, null, notificationProfile);
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, String notificationProfile = null)
        {
            // The cast makes the null user-data argument pick the overload that takes a string
            // dictionary.
            manager.ScheduleNotification(triggerDateTime, title, text, id, (IDictionary<string, string>)null, notificationProfile);
        }

        public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, String notificationProfile = null)
        {
            manager.ScheduleNotificationRepeating(firstTriggerDateTime, intervalSeconds, title, text, id, (IDictionary<string, string>)null, notificationProfile);
        }

        public bool NotificationsEnabled()
        {
			return manager.NotificationsEnabled ();
        }

        public void SetNotificationsEnabled(bool enabled)
        {
			manager.SetNotificationsEnabled(enabled);
        }

        public void CancelNotification(int id)
        {
            manager.CancelNotification(id);
        }

        public void HideNotification(int id)
        {
            manager.HideNotification(id);
        }

        public void CancelAllNotifications()
        {
            manager.CancelAllNotifications();
        }

        public void HideAllNotifications()
        {
            manager.HideAllNotifications();
        }

        public bool IsInitialised
        {
            get { return initialized; }
        }

        public int GetBadge()
        {
            return manager.GetBadge();
        }

        public void SetBadge(int badgeNumber)
        {
            manager.SetBadge(badgeNumber);
        }
    }
}
