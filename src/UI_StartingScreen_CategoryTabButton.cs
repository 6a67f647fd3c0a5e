/*
 * Highlights a category tab while it is hovered or selected, and shows that tab's item list panel
 * only while the tab is selected. Pointer clicks go to the owning group passed in through
 * Initialize. SetSelected, called from outside, stores the selection and either fades the item
 * list's CanvasGroup in or out with a coroutine or applies the result at once. Every frame, Update
 * swaps the background material straight away and eases the label colour toward its normal or
 * active colour. Awake fills in any missing references and hides the item list before any
 * selection arrives.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_StartingScreen_CategoryTabButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("References")]
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Graphic labelGraphic;
    [SerializeField] private GameObject itemList;

    [Header("Background Materials")]
    [SerializeField] private Material normalBackgroundMaterial;
    [SerializeField] private Material activeBackgroundMaterial;

    [Header("Text Colors")]
    [SerializeField] private Color normalTextColor = new Color32(0x30, 0x30, 0x30, 0xFF);
    [SerializeField] private Color activeTextColor = new Color32(0xE7, 0xE7, 0xE7, 0xFF);

    [Header("Animation")]
    [SerializeField] private float visualLerpSpeed = 14f;
    [SerializeField] private float itemListFadeDuration = 0.5f;

    /// <summary>
    /// Stays null until Initialize runs, and clicks are ignored until then.
    /// </summary>
    private UI_StartingScreen_CategoryTabParent group;
    private CanvasGroup itemListCanvasGroup;
    /// <summary>
    /// Handle of the running fade, or null when no fade runs; it is kept so that a new fade or an
    /// instant change can stop the old one first.
    /// </summary>
    private Coroutine fadeRoutine;

    private bool isHovered;
    private bool isSelected;

    /// <summary>
    /// Runs in the editor when the component is reset. GetComponentInChildren also checks this
    /// object itself, and the label search includes inactive children, so the label is the first
    /// Graphic in hierarchy order that is not the background.
    /// </summary>
    private void Reset()
    {
        backgroundImage = GetComponentInChildren<Image>();
        if (labelGraphic == null)
        {
            labelGraphic = System.Array.Find(GetComponentsInChildren<Graphic>(true), graphic => graphic != backgroundImage);
        }
    }

    private void Awake()
    {
        if (backgroundImage == null)
        {
            backgroundImage = GetComponentInChildren<Image>();
        }

        // Runtime fallback that makes the same choice as Reset: the first Graphic, inactive ones
        // included, that is not the background image.
        if (labelGraphic == null)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] != backgroundImage)
                {
                    labelGraphic = graphics[i];
                    break;
                }
            }
        }

        // The list is set up before visuals are applied, so every tab starts unselected, with its
        // list hidden and normal colours.
        SetupItemList();
        ApplyVisualsImmediate(false);
    }

    private void Update()
    {
        UpdateVisuals();
    }

    public void Initialize(UI_StartingScreen_CategoryTabParent owningGroup)
    {
        group = owningGroup;
    }

    /// <summary>
    /// A call with the current state returns early unless instant is true, so an instant call
    /// always reapplies everything. The non-instant path only fades the list; the tab highlight
    /// catches up through Update.
    /// </summary>
    public void SetSelected(bool selected, bool instant = false)
    {
        if (isSelected == selected && !instant)
        {
            return;
        }

        isSelected = selected;
        if (instant)
        {
            // A fade still running would otherwise override the state set here.
            if (fadeRoutine != null)
            {
                StopCoroutine(fadeRoutine);
                fadeRoutine = null;
            }

            // Hover is included so a hovered tab that loses selection stays highlighted.
            ApplyVisualsImmediate(isHovered || isSelected);
            SetItemListVisibleImmediate(isSelected);
            return;
        }

        // If the item list is missing, FadeItemList returns early and only the selection flag
        // changes.
        FadeItemList(isSelected);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        isHovered = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isHovered = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (group != null)
        {
            group.SelectButton(this);
        }
    }

    private void UpdateVisuals()
    {
        bool shouldBeActive = isHovered || isSelected;
        // Frame-rate independent smoothing, t = 1 - e^(-speed * dt). With speed 14 and dt = 1/60,
        // t ≈ 0.21, so the colour closes about 21% of the remaining gap each frame. Unscaled time
        // keeps it moving when timeScale is 0.
        float t = 1f - Mathf.Exp(-visualLerpSpeed * Time.unscaledDeltaTime);


        // Background material state
        if (backgroundImage != null)
        {
            // The material switches instantly; only the text colour eases.
            backgroundImage.material = shouldBeActive ? activeBackgroundMaterial : normalBackgroundMaterial;
        }

        // Text color state
        if (labelGraphic != null)
        {
            Color targetTextColor = shouldBeActive ? activeTextColor : normalTextColor;
            labelGraphic.color = Color.Lerp(labelGraphic.color, targetTextColor, t);
        }
    }

    private void ApplyVisualsImmediate(bool activeState)
    {
        if (backgroundImage != null)
        {
            backgroundImage.material = activeState ? activeBackgroundMaterial : normalBackgroundMaterial;
        }

        if (labelGraphic != null)
        {
            labelGraphic.color = activeState ? activeTextColor : normalTextColor;
        }
    }

    /// <summary>
    /// Adds a CanvasGroup when none exists so that the fades have an alpha to drive; the list then
    /// starts hidden, inactive and not clickable.
    /// </summary>
    private void SetupItemList()
    {
        if (itemList == null)
        {
            return;
        }

        itemListCanvasGroup = itemList.GetComponent<CanvasGroup>();
        if (itemListCanvasGroup == null)
        {
            itemListCanvasGroup = itemList.AddComponent<CanvasGroup>();
        }

        itemListCanvasGroup.alpha = 0f;
        itemListCanvasGroup.interactable = false;
        itemListCanvasGroup.blocksRaycasts = false;
        itemList.SetActive(false);
    }

    private void FadeItemList(bool show)
    {
        if (itemList == null || itemListCanvasGroup == null)
        {
            return;
        }

        // Stopping the previous fade keeps two routines from fighting over the same alpha.
        if (fadeRoutine != null)
        {
            StopCoroutine(fadeRoutine);
        }

        fadeRoutine = StartCoroutine(FadeItemListRoutine(show));
    }

    /// <summary>
    /// Each fade starts from the current alpha, so reversing mid-fade continues smoothly. Example:
    /// with a duration of 0.5, a list hidden halfway to alpha 0.5 and then shown lerps from 0.5 to
    /// 1 over a full 0.5 s.
    /// </summary>
    private System.Collections.IEnumerator FadeItemListRoutine(bool show)
    {
        if (show)
        {
            // The list is activated first so the fade-in is visible, but it accepts no input until
            // it is fully shown.
            itemList.SetActive(true);
            itemListCanvasGroup.interactable = false;
            itemListCanvasGroup.blocksRaycasts = false;

            float startAlpha = itemListCanvasGroup.alpha;
            float time = 0f;
            // When itemListFadeDuration is 0 or less, the loop is skipped and the final values
            // apply at once, without dividing by the duration.
            while (time < itemListFadeDuration)
            {
                time += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(time / itemListFadeDuration);
                itemListCanvasGroup.alpha = Mathf.Lerp(startAlpha, 1f, t);
                yield return null;
            }

            itemListCanvasGroup.alpha = 1f;
            itemListCanvasGroup.interactable = true;
            itemListCanvasGroup.blocksRaycasts = true;
        }
        else
        {
            // Input is cut at the start of hiding, so a list that is fading out cannot be clicked.
            itemListCanvasGroup.interactable = false;
            itemListCanvasGroup.blocksRaycasts = false;

            float startAlpha = itemListCanvasGroup.alpha;
            float time = 0f;
            while (time < itemListFadeDuration)
            {
                time += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(time / itemListFadeDuration);
                itemListCanvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t);
                yield return null;
            }

            itemListCanvasGroup.alpha = 0f;
            // The list is deactivated only after it reaches alpha 0.
            itemList.SetActive(false);
        }

        fadeRoutine = null;
    }

    /// <summary>
    /// Instant counterpart of the fade routine, used by SetSelected after any running fade has been
    /// stopped.
    /// </summary>
    private void SetItemListVisibleImmediate(bool show)
    {
        if (itemList == null || itemListCanvasGroup == null)
        {
            return;
        }

        itemList.SetActive(show);
        itemListCanvasGroup.alpha = show ? 1f : 0f;
        itemListCanvasGroup.interactable = show;
        itemListCanvasGroup.blocksRaycasts = show;
    }
}
