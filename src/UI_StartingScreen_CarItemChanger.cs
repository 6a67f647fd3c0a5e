/*
 * Represents one selectable car-part item. It shows the item's sprite and, when pressed, passes
 * itself to a preview changer, which reads its type, index, prefabs and rotation offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_StartingScreen_CarItemChanger : MonoBehaviour, IPointerDownHandler
{
    public CarPartType partType;

    [Range(0, 4)]
    public int partIndex;

    [Header("Used for Body / FWing / RWing")]
    public GameObject partPrefab;

    [Header("Manual rotation offset")]
    public Vector3 rotationOffset;

    [Header("Used only if Part Type = WheelSet")]
    public GameObject frWheelPrefab;
    public GameObject flWheelPrefab;
    public GameObject rrWheelPrefab;
    public GameObject rlWheelPrefab;

    [Header("Reference to Car Preview object")]
    [SerializeField] private UI_StartingScreen_CarPreviewChanger targetPreviewChanger;

    [Header("UI Image")]
    [SerializeField] private Sprite itemSprite;

    private void Start()
    {
        ApplySpriteToFirstGrandchildImage();
    }

    /// <summary>
    /// OnValidate runs in the editor when serialized values change, so the sprite preview updates
    /// without entering play mode.
    /// </summary>
    private void OnValidate()
    {
        ApplySpriteToFirstGrandchildImage();
    }

    /// <summary>
    /// Expects the Image on the first child of the first child; a missing level or component makes
    /// it stop silently.
    /// </summary>
    private void ApplySpriteToFirstGrandchildImage()
    {
        if (itemSprite == null)
            return;

        if (transform.childCount == 0)
            return;

        Transform firstChild = transform.GetChild(0);

        if (firstChild.childCount == 0)
            return;

        Image image = firstChild.GetChild(0).GetComponent<Image>();

        if (image == null)
            return;

        image.sprite = itemSprite;
    }

    public void ClickItem()
    {
        if (targetPreviewChanger == null)
        {
            // Falls back to a scene search and caches the result in the field for later clicks.
            targetPreviewChanger = FindObjectOfType<UI_StartingScreen_CarPreviewChanger>();
        }

        if (targetPreviewChanger == null)
            return;

        targetPreviewChanger.ApplyItem(this);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        ClickItem();
    }
}
