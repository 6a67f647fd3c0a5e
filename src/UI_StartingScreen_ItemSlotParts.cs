/*
 * Holds one car part's category, prefab and icon. It shows the icon sprite and, on pointer down,
 * raises a static event carrying itself, so listeners such as UI_StartingScreen_ChangeCarParts
 * react without a reference to each slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class UI_StartingScreen_ItemSlotParts : MonoBehaviour, IPointerDownHandler
{
    public enum ItemCategory
    {
        Body,
        FrontWheels,
        BackWheels,
        Front,
        Back
    }

    [Header("Item Data")]
    public ItemCategory category;
    public GameObject partPrefab;

    [Header("UI")]
    public Image iconImage;
    public Sprite iconSprite;

    // static event is shared by all slots
    public static event Action<UI_StartingScreen_ItemSlotParts> OnAnyItemClicked;

    private void Start()
    {
        RefreshIcon();
    }

    /// <summary>
    /// OnValidate runs in the editor when values change, so the icon updates outside play mode.
    /// </summary>
    private void OnValidate()
    {
        RefreshIcon();
    }

    public void RefreshIcon()
    {
        if (iconImage != null)
            iconImage.sprite = iconSprite;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Fires on press rather than release; the null-conditional call does nothing when nothing
        // is subscribed.
        OnAnyItemClicked?.Invoke(this);
    }
}
