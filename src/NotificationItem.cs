/*
 * A single on-screen notification. It slides to a slot chosen by the manager, waits idleTime
 * seconds of real time, then drifts upward while fading out. At the end it asks the manager to
 * drop it and destroys itself. Show starts both the movement and the lifetime, and the manager may
 * call MoveTo again at any time to restack it, even mid-fade. During the fade, position is treated
 * as a base slot plus fadeStartOffset, which LifeRoutine and MoveDisappearingBaseRoutine both
 * read.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(CanvasGroup))]
public class NotificationItem : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private TMP_Text messageText;
    [SerializeField] private Image backgroundImage;

    [Header("Lifetime")]
    [SerializeField] private float idleTime = 5f;
    [SerializeField] private float fadeOutTime = 1.5f;
    [SerializeField] private float fadeUpDistance = 35f;

    [Header("Optional Styling")]
    [SerializeField] private Color defaultTextColor = Color.white;

    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    private Coroutine moveCoroutine;
    private Coroutine lifeCoroutine;

    private bool isDisappearing = false;
    private Vector2 fadeStartOffset = Vector2.zero;
    private float fadeElapsed = 0f;

    /// <summary>
    /// These fall back to 320 by 50 while rectTransform is unset, as on the prefab asset, where
    /// Awake has not run.
    /// </summary>
    public float Width =>
        rectTransform != null ? rectTransform.rect.width : 320f;

    public float Height =>
        rectTransform != null ? rectTransform.rect.height : 50f;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();

        // With anchor and pivot both at the bottom-right, anchoredPosition (-20, 20) puts the
        // item's bottom-right corner 20 units in from the parent's corner. A positive x places it
        // off-screen to the right.
        rectTransform.anchorMin = new Vector2(1f, 0f);
        rectTransform.anchorMax = new Vector2(1f, 0f);
        rectTransform.pivot = new Vector2(1f, 0f);

        canvasGroup.alpha = 1f;
    }

    public void SetData(string text, NotificationsManager.NotificationType type)
    {
        messageText.text = text;
        messageText.color = defaultTextColor;
    }

    public void SetInstantPosition(Vector2 anchoredPos)
    {
        rectTransform.anchoredPosition = anchoredPos;
    }

    public void Show(float targetX, float targetY, float duration, NotificationsManager manager)
    {
        MoveTo(new Vector2(targetX, targetY), duration);

        if (lifeCoroutine != null)
            StopCoroutine(lifeCoroutine);

        lifeCoroutine = StartCoroutine(LifeRoutine(manager));
    }

    /// <summary>
    /// A running move is stopped first, so each call retargets smoothly from wherever the item
    /// currently is.
    /// </summary>
    public void MoveTo(Vector2 targetPos, float duration)
    {
        if (isDisappearing)
        {
            if (moveCoroutine != null)
                StopCoroutine(moveCoroutine);

            moveCoroutine = StartCoroutine(MoveDisappearingBaseRoutine(targetPos, duration));
            return;
        }

        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);

        moveCoroutine = StartCoroutine(MoveRoutine(targetPos, duration));
    }    
    
    private IEnumerator MoveDisappearingBaseRoutine(Vector2 targetPos, float duration)
    {
        // Only the base is interpolated, and the current fade offset is added back each frame. For
        // example, visible y 80 with offset 14 gives a base of 66 that eases toward targetPos.
        Vector2 startVisiblePos = rectTransform.anchoredPosition;

        // reconstruct current base position
        Vector2 startBasePos = startVisiblePos - fadeStartOffset;

        float time = 0f;
        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            // Unscaled time keeps the animation running when timeScale is 0. With a duration of 0
            // the loop is skipped and the item snaps to the target.
            float t = Mathf.Clamp01(time / duration);
            t = EaseOutCubic(t);

            Vector2 newBasePos = Vector2.LerpUnclamped(startBasePos, targetPos, t);

            // border stays exactly offset from the base
            rectTransform.anchoredPosition = newBasePos + fadeStartOffset;

            yield return null;
        }

        rectTransform.anchoredPosition = targetPos + fadeStartOffset;
        moveCoroutine = null;
    }

    private IEnumerator MoveRoutine(Vector2 targetPos, float duration)
    {
        Vector2 startPos = rectTransform.anchoredPosition;
        float time = 0f;

        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(time / duration);

            t = EaseOutCubic(t);

            rectTransform.anchoredPosition = Vector2.LerpUnclamped(startPos, targetPos, t);
            yield return null;
        }

        rectTransform.anchoredPosition = targetPos;
        moveCoroutine = null;
    }

    private IEnumerator LifeRoutine(NotificationsManager manager)
    {
        yield return new WaitForSecondsRealtime(idleTime);

        isDisappearing = true;
        fadeElapsed = 0f;
        fadeStartOffset = Vector2.zero;

        Vector2 baseStartPos = rectTransform.anchoredPosition;

        // Each frame the offset is fadeUpDistance times t, and alpha is 1 minus t. Halfway through
        // a 1.5 s fade, t is 0.5, so the item has risen 17.5 units at half opacity.
        while (fadeElapsed < fadeOutTime)
        {
            fadeElapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(fadeElapsed / fadeOutTime);

            // only the border/visible rect moves up
            fadeStartOffset = Vector2.up * (fadeUpDistance * t);
            rectTransform.anchoredPosition = baseStartPos + fadeStartOffset;

            canvasGroup.alpha = 1f - t;

            // remember base position in case neighbors move during fade
            baseStartPos = rectTransform.anchoredPosition - fadeStartOffset;

            yield return null;
        }

        canvasGroup.alpha = 0f;
        // The manager removes the item before it is destroyed, so the manager can restack the
        // remaining items without this one.
        manager.RemoveNotification(this);
        Destroy(gameObject);
    }
    private float EaseOutCubic(float t)
    {
        // For example, t of 0.5 gives 1 - 0.125 = 0.875, so most of the travel happens early.
        return 1f - Mathf.Pow(1f - t, 3f);
    }

    public bool IsDisappearing()
    {
        return isDisappearing;
    }

}
