/*
 * Builds and updates a 3D car preview on a stand from item selections. Awake adopts the body under
 * the stand, aligns it, and records its mount points and their template parts. ApplyItem stores
 * the chosen index, forwards it to RaceSettingsManager and then swaps the body, the wheel set or a
 * single part. A body swap keeps installed parts by detaching them, rebuilding the mount and part
 * dictionaries for the new body, and reattaching them. Parts are aligned through a child named
 * "Transform", and bodies through a child named "Stand".
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_StartingScreen_CarPreviewChanger : MonoBehaviour
{
    [Header("Car Preview > Stand")]
    [SerializeField] private Transform previewStand;

    [Header("Current body inside Stand")]
    [SerializeField] private GameObject currentBody;
   
    [Header("Selected Indexes")]
    [SerializeField] private int selectedBodyIndex = 0;
    [SerializeField] private int selectedWheelSetIndex = 0;
    [SerializeField] private int selectedFrontWingIndex = 0;
    [SerializeField] private int selectedRearWingIndex = 0;
    
    public int SelectedBodyIndex
    {
        get { return selectedBodyIndex; }
    }

    public int SelectedWheelSetIndex
    {
        get { return selectedWheelSetIndex; }
    }

    public int SelectedFrontWingIndex
    {
        get { return selectedFrontWingIndex; }
    }

    public int SelectedRearWingIndex
    {
        get { return selectedRearWingIndex; }
    }

    /// <summary>
    /// Each name is also the mount child's name on a body, since CacheMounts looks mounts up by
    /// ToString().
    /// </summary>
    private static readonly CarPartType[] MountPartTypes =
    {
        CarPartType.FWing,
        CarPartType.RWing,
        CarPartType.FRWheel,
        CarPartType.FLWheel,
        CarPartType.RRWheel,
        CarPartType.RLWheel
    };

    /// <summary>
    /// Mount transforms on the current body, rebuilt whenever the body changes.
    /// </summary>
    private readonly Dictionary<CarPartType, Transform> mounts =
        new Dictionary<CarPartType, Transform>();

    /// <summary>
    /// Part currently attached to each mount, either a template from the body prefab or a part
    /// placed by ReplacePart.
    /// </summary>
    private readonly Dictionary<CarPartType, GameObject> installedParts =
    new Dictionary<CarPartType, GameObject>();
    /// <summary>
    /// Rotation offset already applied to the current body's children, so a later offset applies
    /// only the difference.
    /// </summary>
    private Vector3 currentBodyChildrenRotationOffset = Vector3.zero;
    
    private void Awake()
    {
        if (previewStand == null)
        {
            previewStand = transform.Find("Stand");
        }

        if (previewStand == null)
        {
            return;
        }

        // Without an assigned body, the stand's first child is used.
        if (currentBody == null && previewStand.childCount > 0)
        {
            currentBody = previewStand.GetChild(0).gameObject;
        }

       

        if (currentBody != null)
        {
            // Alignment runs before mounts are cached; the mounts are then read from the aligned
            // body.
            SnapBodyStandToPreviewStand(currentBody.transform);
            CacheMounts();
            CaptureTemplateParts();
            currentBodyChildrenRotationOffset = Vector3.zero;
        }
    }

    /// <summary>
    /// Body and wing items also record their index, and wheel sets check their four wheel prefabs
    /// instead of partPrefab.
    /// </summary>
    public void ApplyItem(UI_StartingScreen_CarItemChanger item)
    {
        if (item == null)
            return;

        if (item.partType == CarPartType.Body)
        {
            if (item.partPrefab == null)
                return;

            selectedBodyIndex = item.partIndex;

            if (RaceSettingsManager.instance != null)
            {
                RaceSettingsManager.instance.SetCarPartIndex(CarPartType.Body, item.partIndex);
            }

            ReplaceBody(item.partPrefab, item.rotationOffset);
            return;
        }

        // Reached even with a null partPrefab, because wheel sets use their own four prefab
        // fields.
        if (item.partType == CarPartType.WheelSet)
        {
            selectedWheelSetIndex = item.partIndex;

            if (RaceSettingsManager.instance != null)
            {
                RaceSettingsManager.instance.SetCarPartIndex(CarPartType.WheelSet, item.partIndex);
            }

            ReplaceWheelSet(item);
            return;
        }

        // Applies to the remaining types; a type with no recorded index still reaches ReplacePart,
        // which ignores it without a mount.
        if (item.partPrefab == null)
            return;

        if (item.partType == CarPartType.FWing)
        {
            selectedFrontWingIndex = item.partIndex;

            if (RaceSettingsManager.instance != null)
            {
                RaceSettingsManager.instance.SetCarPartIndex(CarPartType.FWing, item.partIndex);
            }
        }
        else if (item.partType == CarPartType.RWing)
        {
            selectedRearWingIndex = item.partIndex;

            if (RaceSettingsManager.instance != null)
            {
                RaceSettingsManager.instance.SetCarPartIndex(CarPartType.RWing, item.partIndex);
            }
        }

        ReplacePart(item.partType, item.partPrefab, item.rotationOffset);
    }

    public void ReplaceBody(GameObject newBodyPrefab, Vector3 bodyRotationOffset)
    {
        if (newBodyPrefab == null)
            return;

        if (previewStand == null)
            return;

        // Parts held here survive the body swap and are reattached to the new body's matching
        // mounts.
        Dictionary<CarPartType, GameObject> detachedParts = new Dictionary<CarPartType, GameObject>();

        foreach (CarPartType partType in MountPartTypes)
        {
            GameObject installedPart;

            if (installedParts.TryGetValue(partType, out installedPart) && installedPart != null)
            {
                // Unparenting keeps them out of the old body's destruction and keeps their world
                // pose.
                installedPart.transform.SetParent(null, true);
                detachedParts[partType] = installedPart;
            }
        }

        if (currentBody != null)
        {
            // Unity's Destroy takes effect at the end of the frame, and the detach above has
            // already moved the parts out.
            Destroy(currentBody);
        }

        currentBody = Instantiate(newBodyPrefab, previewStand);
        currentBody.name = newBodyPrefab.name;
        // Reset to zero so the delta in ApplyBodyChildrenRotationOffset equals the full item
        // offset for the fresh body.
        currentBodyChildrenRotationOffset = Vector3.zero;
        ApplyBodyChildrenRotationOffset(bodyRotationOffset);

        mounts.Clear();
        installedParts.Clear();

        CacheMounts();
        CaptureTemplateParts();

        foreach (KeyValuePair<CarPartType, GameObject> kvp in detachedParts)
        {
            Transform newMount;

            // A part whose mount doesn't exist on the new body is destroyed.
            if (!mounts.TryGetValue(kvp.Key, out newMount) || newMount == null)
            {
                Destroy(kvp.Value);
                continue;
            }

            // A carried-over part takes the place of the part that came with the new body.
            GameObject templatePart;

            if (installedParts.TryGetValue(kvp.Key, out templatePart))
            {
                Destroy(templatePart);
            }

            // Reattached with a zero extra rotation, so only the "Transform" alignment applies.
            AttachPartToMount(kvp.Value, newMount, Vector3.zero);
            installedParts[kvp.Key] = kvp.Value;
        }
    }

    public void ReplacePart(CarPartType partType, GameObject newPartPrefab, Vector3 extraRotation)
    {
        if (newPartPrefab == null)
            return;

        if (currentBody == null)
            return;

        Transform mount;

        if (!mounts.TryGetValue(partType, out mount) || mount == null)
            return;

        GameObject installedPart;

        // The old part is destroyed before the new one is attached; without a mount, both the
        // lookup and this step are skipped.
        if (installedParts.TryGetValue(partType, out installedPart) && installedPart != null)
        {
            Destroy(installedPart);
        }

        // Instantiated without a parent; AttachPartToMount sets the parent and local pose.
        GameObject newPart = Instantiate(newPartPrefab);
        newPart.name = newPartPrefab.name;

        AttachPartToMount(newPart, mount, extraRotation);

        installedParts[partType] = newPart;
    }

    /// <summary>
    /// A null wheel prefab makes its ReplacePart return early and leaves that wheel unchanged.
    /// </summary>
    private void ReplaceWheelSet(UI_StartingScreen_CarItemChanger item)
    {
        ReplacePart(CarPartType.FRWheel, item.frWheelPrefab, item.rotationOffset);
        ReplacePart(CarPartType.FLWheel, item.flWheelPrefab, item.rotationOffset);
        ReplacePart(CarPartType.RRWheel, item.rrWheelPrefab, item.rotationOffset);
        ReplacePart(CarPartType.RLWheel, item.rlWheelPrefab, item.rotationOffset);
    }

    private void CacheMounts()
    {
        mounts.Clear();

        if (currentBody == null)
            return;

        foreach (CarPartType partType in MountPartTypes)
        {
            // Transform.Find with a plain name only checks direct children, so mounts must be
            // direct children of the body root.
            Transform mount = currentBody.transform.Find(partType.ToString());

            if (mount == null)
                continue;

            mounts[partType] = mount;
        }
    }

    private void CaptureTemplateParts()
    {
        installedParts.Clear();

        foreach (CarPartType partType in MountPartTypes)
        {
            Transform mount;

            if (!mounts.TryGetValue(partType, out mount) || mount == null)
                continue;

            if (mount.childCount == 0)
                continue;

            // Only the first child of each mount counts as its installed part.
            installedParts[partType] = mount.GetChild(0).gameObject;
        }
    }

    /// <summary>
    /// Places the part so its "Transform" child sits exactly on the mount's origin with the mount's
    /// orientation, then applies extraRotation.
    /// </summary>
    private void AttachPartToMount(GameObject partInstance, Transform mount, Vector3 extraRotation)
    {
        if (partInstance == null || mount == null)
            return;

        // A part without this child is destroyed and not attached.
        Transform pointTransform = partInstance.transform.Find("Transform");

        if (pointTransform == null)
        {
            Destroy(partInstance);
            return;
        }

        partInstance.transform.SetParent(mount, false);

        // Example: with point rotation identity and point position (0,0.2,0), the part gets local
        // position (0,−0.2,0), so the point lands at the mount origin.
        Quaternion correctionRotation = Quaternion.Inverse(pointTransform.localRotation);

        Vector3 desiredLocalPosition = -(correctionRotation * pointTransform.localPosition);

        partInstance.transform.localRotation = correctionRotation;
        partInstance.transform.localPosition = desiredLocalPosition;
        partInstance.transform.localScale = Vector3.one;

        // Applied on the right, so the rotation is about the part's own origin and axes after
        // alignment.
        partInstance.transform.localRotation *= Quaternion.Euler(extraRotation);
    }

    private void ApplyBodyChildrenRotationOffset(Vector3 newOffset)
    {
        if (currentBody == null)
            return;

        // Only the change since the last offset is applied; an unchanged offset just re-aligns the
        // stand.
        Vector3 delta = newOffset - currentBodyChildrenRotationOffset;

        if (delta == Vector3.zero)
        {
            SnapBodyStandToPreviewStand(currentBody.transform);
            return;
        }

        // Each direct child, the "Stand" child included, is turned about the body origin by
        // Euler(−delta).
        Quaternion inverseDeltaRotation = Quaternion.Euler(-delta);

        foreach (Transform child in currentBody.transform)
        {
            child.localPosition = inverseDeltaRotation * child.localPosition;
            child.localRotation = inverseDeltaRotation * child.localRotation;
        }

        currentBodyChildrenRotationOffset = newOffset;
        SnapBodyStandToPreviewStand(currentBody.transform);
    }

    private void SnapBodyStandToPreviewStand(Transform bodyRoot)
    {
        if (previewStand == null)
            return;

        Transform bodyStand = bodyRoot.Find("Stand");

        if (bodyStand == null)
            return;

        // The local pose is set below, so the parent change does not keep the world pose.
        bodyRoot.SetParent(previewStand, false);

        // The same inverse-pose math as AttachPartToMount: the body's Stand ends at the preview
        // stand's origin with its orientation.
        bodyRoot.localRotation = Quaternion.Inverse(bodyStand.localRotation);

        bodyRoot.localPosition = -(bodyRoot.localRotation * bodyStand.localPosition);
    }
}
