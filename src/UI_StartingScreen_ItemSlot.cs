/*
 * On click, a colour slot asks its assigned CarEditor to apply a material by its stored name,
 * unless it is not a colour slot, has no receiver or has a blank name.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_StartingScreen_ItemSlot : MonoBehaviour, IPointerClickHandler
{

    [Header("Color")]
    [SerializeField] private string materialNameToSend;
    [SerializeField] private CarEditor colorReceiver;

    [Header("Mode")]
    [SerializeField] private bool isColorSlot = true;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isColorSlot) return;

        if (colorReceiver == null) return;
        if (string.IsNullOrWhiteSpace(materialNameToSend)) return;

        colorReceiver.ApplyMaterialByName(materialNameToSend);
    }
}
