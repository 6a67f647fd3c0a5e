/*
 * Swaps car part models when a part slot is clicked. While enabled, it listens to the static click
 * event raised by the UI_StartingScreen_ItemSlotParts slots and uses the slot's category to pick a
 * mount transform and that mount's tracked instance. It then destroys the old instance and spawns
 * the slot's prefab under the mount, so each category tracks at most one spawned part.
 */
using UnityEngine;

public class UI_StartingScreen_ChangeCarParts : MonoBehaviour
{
    [Header("Car Part Parents")]
    public Transform bodyPart;
    public Transform frontWheelsPart;
    public Transform backWheelsPart;
    public Transform frontPart;
    public Transform backPart;

    [Header("Current Spawned Parts")]
    public GameObject currentBody;
    public GameObject currentFrontWheels;
    public GameObject currentBackWheels;
    public GameObject currentFront;
    public GameObject currentBack;

    /// <summary>
    /// The static event holds this handler, so subscribing here and unsubscribing in OnDisable
    /// stops disabled or destroyed objects from receiving clicks.
    /// </summary>
    private void OnEnable()
    {
        UI_StartingScreen_ItemSlotParts.OnAnyItemClicked += OnItemClicked;
    }

    private void OnDisable()
    {
        UI_StartingScreen_ItemSlotParts.OnAnyItemClicked -= OnItemClicked;
    }

    private void OnItemClicked(UI_StartingScreen_ItemSlotParts item)
    {
        if (item == null || item.partPrefab == null) return;

        // A category with no matching case is ignored.
        switch (item.category)
        {
            case UI_StartingScreen_ItemSlotParts.ItemCategory.Body:
                SwapPart(bodyPart, ref currentBody, item.partPrefab);
                break;

            case UI_StartingScreen_ItemSlotParts.ItemCategory.FrontWheels:
                SwapPart(frontWheelsPart, ref currentFrontWheels, item.partPrefab);
                break;

            case UI_StartingScreen_ItemSlotParts.ItemCategory.BackWheels:
                SwapPart(backWheelsPart, ref currentBackWheels, item.partPrefab);
                break;

            case UI_StartingScreen_ItemSlotParts.ItemCategory.Front:
                SwapPart(frontPart, ref currentFront, item.partPrefab);
                break;

            case UI_StartingScreen_ItemSlotParts.ItemCategory.Back:
                SwapPart(backPart, ref currentBack, item.partPrefab);
                break;
        }
    }

    /// <summary>
    /// currentPart is passed by ref so the caller's field holds the new instance. Destroy is
    /// deferred to the end of the frame, so the old and new parts coexist for that frame.
    /// </summary>
    private void SwapPart(Transform parentPart, ref GameObject currentPart, GameObject newPartPrefab)
    {
        // A missing mount leaves the current part in place.
        if (parentPart == null || newPartPrefab == null) return;

        if (currentPart != null)
        {
            Destroy(currentPart);
        }

        currentPart = Instantiate(newPartPrefab, parentPart);
        // The local transform is reset so the part sits at the mount's origin, whatever transform
        // the prefab itself has.
        currentPart.transform.localPosition = Vector3.zero;
        currentPart.transform.localRotation = Quaternion.identity;
        currentPart.transform.localScale = Vector3.one;
    }
}
