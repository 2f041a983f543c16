// Stand-in for UTNotifications (device notifications): keeps scheduled and shown notifications and the badge.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        public readonly string title;
        public readonly string text;
        public readonly int id;
        public readonly IDictionary<string, string> userData;
        public readonly string notificationProfile;

        public ReceivedNotification(string title, string text, int id, IDictionary<string, string> userData, string notificationProfile)
        {
            this.title = title;
            this.text = text;
            this.id = id;
            this.userData = userData;
            this.notificationProfile = notificationProfile;
        }
    }

    public class ScheduledNotification
    {
        public DateTime triggerDateTime;
        public int intervalSeconds;
        public string title;
        public string text;
        public int id;
        public IDictionary<string, string> userData;
        public string notificationProfile;
    }

    public class Manager
    {
        static Manager instance;
        public static Manager Instance { get { return instance ?? (instance = new Manager()); } }

        readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        readonly List<ReceivedNotification> shown = new List<ReceivedNotification>();
        bool enabled = true;
        int badge;

        public event Action<ReceivedNotification> OnNotificationClicked;
        public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

        // Host hooks: what the device holds now.
        public ReadOnlyCollection<ScheduledNotification> Scheduled { get { return scheduled.AsReadOnly(); } }
        public ReadOnlyCollection<ReceivedNotification> Shown { get { return shown.AsReadOnly(); } }

        /// <summary>
        /// Always returns true and ignores all three arguments, unlike UTNotifications, whose
        /// result tells whether initialization succeeded.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            return true;
        }

        public void PostLocalNotification(string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
        {
            if (!enabled) return;
            HideNotification(id);
            shown.Add(new ReceivedNotification(title, text, id, userData, notificationProfile));
        }

        public void ScheduleNotification(DateTime triggerDateTime, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
        {
            ScheduleNotificationRepeating(triggerDateTime, 0, title, text, id, userData, notificationProfile);
        }

        public void ScheduleNotificationRepeating(DateTime firstTriggerDateTime, int intervalSeconds, string title, string text, int id, IDictionary<string, string> userData = null, string notificationProfile = null)
        {
            if (!enabled) return;
            scheduled.RemoveAll(n => n.id == id);
            scheduled.Add(new ScheduledNotification { triggerDateTime = firstTriggerDateTime, intervalSeconds = intervalSeconds, title = title, text = text, id = id, userData = userData, notificationProfile = notificationProfile });
        }

        public bool NotificationsEnabled() { return enabled; }

        public void SetNotificationsEnabled(bool enabled) { this.enabled = enabled; }

        public void CancelNotification(int id)
        {
            scheduled.RemoveAll(n => n.id == id);
            HideNotification(id);
        }

        public void CancelAllNotifications()
        {
            scheduled.Clear();
            shown.Clear();
        }

        public void HideNotification(int id) { shown.RemoveAll(n => n.id == id); }

        public void HideAllNotifications() { shown.Clear(); }

        public int GetBadge() { return badge; }

        public void SetBadge(int badgeNumber) { badge = badgeNumber; }

        // Host hook: shows every scheduled notification due at 'now' (repeating ones move on to their next
        // time) and raises OnNotificationsReceived with them.
        public IList<ReceivedNotification> FireDue(DateTime now)
        {
            var fired = new List<ReceivedNotification>();
            foreach (var n in scheduled.ToArray())
            {
                if (n.triggerDateTime > now) continue;
                var received = new ReceivedNotification(n.title, n.text, n.id, n.userData, n.notificationProfile);
                HideNotification(n.id);
                shown.Add(received);
                fired.Add(received);
                if (n.intervalSeconds > 0)
                {
                    while (n.triggerDateTime <= now) n.triggerDateTime = n.triggerDateTime.AddSeconds(n.intervalSeconds);
                }
                else
                {
                    scheduled.Remove(n);
                }
            }
            if (fired.Count > 0 && OnNotificationsReceived != null) OnNotificationsReceived(fired);
            return fired;
        }

        // Host hook: the player taps a shown notification; returns false when none with that id is shown.
        public bool SimulateClick(int id)
        {
            var n = shown.Find(x => x.id == id);
            if (n == null) return false;
            shown.Remove(n);
            if (OnNotificationClicked != null) OnNotificationClicked(n);
            return true;
        }
    }
}
