/*
 * Stacks notifications upward from the bottom-right of notificationsRoot. The Show methods build a
 * message and enqueue it. Everything enqueued during one frame is instantiated together a frame
 * later, and each item slides in from the right to a slot above the existing ones. When an item
 * finishes fading it calls RemoveNotification, which moves the remaining non-fading items down to
 * close the gap. Slot heights are summed from each item's Height plus spacing, starting at
 * bottomMargin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NotificationsManager : MonoBehaviour
{
    public enum NotificationType
    {
        Custom,
        ReactionTime,
        RaceTime,
        TotalTime
    }

    public NotificationsManager instance { get; private set; }

    [Header("Layout")]
    [SerializeField] private float rightMargin = 20f;
    [SerializeField] private float bottomMargin = 20f;
    [SerializeField] private float spacing = 10f;

    [Header("References")]
    [SerializeField] private RectTransform notificationsRoot;
    [SerializeField] private NotificationItem notificationPrefab;

    [Header("Animation")]
    [SerializeField] private float slideInDuration = 0.35f;
    [SerializeField] private float rearrangeDuration = 0.25f;

    private readonly List<NotificationItem> activeNotifications = new();
    private readonly List<QueuedNotification> pendingNotifications = new();
    private Coroutine flushCoroutine;

    private struct QueuedNotification
    {
        public string text;
        public NotificationType type;

        public QueuedNotification(string text, NotificationType type)
        {
            this.text = text;
            this.type = type;
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Show(string text)
    {
        // Nothing is enqueued while instance is unset, which is the case before Awake runs.
        if (instance == null) return;

        instance.Enqueue(text, NotificationType.Custom);
    }

    public void ShowCustom(string text)
    {
        Show(text);
    }

    public void ShowReactionTime(float seconds)
    {
        if (instance == null) return;

        // The text switches to Greek when LanguageManager reports it and wraps the value in a
        // rich-text colour tag. For example, 1.23456 seconds shows as 1.235s. All three timing
        // messages are queued as Custom.
        string message = LanguageManager.Instance != null && LanguageManager.Instance.isGreek ? $"Αντίδραση: <color=#FFFF00>{seconds:0.000}s</color>" : $"Reaction: <color=#FFFF00>{seconds:0.000}s</color>";

        instance.Enqueue(message, NotificationType.Custom);
    }

    public void ShowRaceTime(float seconds)
    {
        if (instance == null) return;

        string message = LanguageManager.Instance != null && LanguageManager.Instance.isGreek ? $"Χρόνος αγώνα: <color=#00FFFF>{seconds:0.000}s</color>" : $"Race time: <color=#00FFFF>{seconds:0.000}s</color>";

        instance.Enqueue(message, NotificationType.Custom);
    }

    public void ShowTotalTime(float seconds)
    {
        if (instance == null) return;

        string message = LanguageManager.Instance != null && LanguageManager.Instance.isGreek ? $"Συνολικός χρόνος: <color=#FFAA00>{seconds:0.000}s</color>" : $"Total time: <color=#FFAA00>{seconds:0.000}s</color>";

        instance.Enqueue(message, NotificationType.Custom);
    }

    private void Enqueue(string text, NotificationType type)
    {
        pendingNotifications.Add(new QueuedNotification(text, type));

        // Only one flush runs at a time. Calls made before it resumes just append to the pending
        // list.
        if (flushCoroutine == null)
        {
            flushCoroutine = StartCoroutine(FlushPendingAtEndOfFrame());
        }
    }

    private IEnumerator FlushPendingAtEndOfFrame()
    {
        // Resuming on the next frame batches every message queued in the meantime into one layout
        // pass.
        yield return null;

        int existingCount = activeNotifications.Count;
        int pendingCount = pendingNotifications.Count;

        List<NotificationItem> spawned = new List<NotificationItem>();

        for (int i = 0; i < pendingCount; i++)
        {
            QueuedNotification data = pendingNotifications[i];

            NotificationItem item = Instantiate(notificationPrefab, notificationsRoot);
            item.SetData(data.text, data.type);

            // Slots continue after the existing items. For example, with 2 active and 3 pending,
            // the new items take indices 2, 3 and 4.
            float targetY = GetYForIndex(existingCount + i);
            // Starting one width plus 50 to the right of the anchor keeps the item off-screen
            // until it slides in.
            float startX = item.Width + 50f;
            float finalX = -rightMargin;

            item.SetInstantPosition(new Vector2(startX, targetY));
            item.Show(finalX, targetY, slideInDuration, this);

            spawned.Add(item);
        }

        // New items join the list only after the loop. While it runs, GetYForIndex therefore uses
        // the prefab's Height for slots beyond the existing items.
        activeNotifications.AddRange(spawned);
        pendingNotifications.Clear();
        flushCoroutine = null;

        // This second pass retargets every active item, including ones already fading, against the
        // updated list.
        for (int i = 0; i < activeNotifications.Count; i++)
        {
            NotificationItem item = activeNotifications[i];
            if (item == null) continue;

            float targetY = GetYForIndex(i);
            // Items spawned in this batch keep sliding in over slideInDuration.
            item.MoveTo(new Vector2(-rightMargin, targetY), spawned.Contains(item) ? slideInDuration : rearrangeDuration);
        }
    }

    /// <summary>
    /// For example, with bottomMargin 20, heights of 50 and spacing 10, index 0 is at 20 and index
    /// 2 is at 20 + 60 + 60 = 140.
    /// </summary>
    private float GetYForIndex(int index)
    {
        float y = bottomMargin;

        for (int i = 0; i < index; i++)
        {
            if (i < activeNotifications.Count && activeNotifications[i] != null)
            {
                y += activeNotifications[i].Height + spacing;
            }
            else
            {
                // fallback for not-yet-initialized spawned items
                y += notificationPrefab.Height + spacing;
            }
        }

        return y;
    }
    /// <summary>
    /// Fading and null entries add no height, so the remaining items close up over the slots those
    /// entries occupy.
    /// </summary>
    private float GetYForIndexIgnoringDisappearing(int index)
    {
        float y = bottomMargin;

        for (int i = 0; i < index; i++)
        {
            if (i < activeNotifications.Count &&
                activeNotifications[i] != null &&
                !activeNotifications[i].IsDisappearing())
            {
                y += activeNotifications[i].Height + spacing;
            }
        }

        return y;
    }
    public void RemoveNotification(NotificationItem item)
    {
        // A second call for the same item returns here and changes nothing.
        if (!activeNotifications.Contains(item)) return;

        activeNotifications.Remove(item);

        for (int i = 0; i < activeNotifications.Count; i++)
        {
            NotificationItem remaining = activeNotifications[i];
            if (remaining == null) continue;

            // If this notification is disappearing, ignore it in new layout calculations
            if (!remaining.IsDisappearing())
            {
                float y = GetYForIndexIgnoringDisappearing(i);
                remaining.MoveTo(new Vector2(-rightMargin, y), rearrangeDuration);
            }
        }
    }
}
