/*
 * Builds the displayed car from interchangeable prefabs: a body placed under a stand transform,
 * and wings and wheels attached to mount transforms found by name inside that body. Awake locates
 * the stand and the existing body, caches its mounts and records the parts already under them;
 * Start then rebuilds the car from the saved indices in RaceSettingsManager. Every replacement
 * reads and rewrites the shared mounts and installedParts maps, so the body must be in place and
 * its mounts cached before any part can be swapped. Each attached part is positioned through a
 * child named Transform that marks its attachment point.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Body and WheelSet have no mount of their own; the other names double as the child names looked
/// up inside a body.
/// </summary>
public enum CarPartType
{
    Body,
    FWing,
    RWing,
    FRWheel,
    FLWheel,
    RRWheel,
    RLWheel,
    WheelSet
}

/// <summary>
/// Groups the four wheel prefabs that are applied together; a null entry skips the replacement of
/// that wheel.
/// </summary>
[System.Serializable]
public class WheelSetData
{
    public GameObject frWheelPrefab;
    public GameObject flWheelPrefab;
    public GameObject rrWheelPrefab;
    public GameObject rlWheelPrefab;
}

public class CarLoader : MonoBehaviour
{
    [Header("Available Prefabs")]
    [SerializeField] private List<GameObject> bodyPrefabs = new List<GameObject>();
    [SerializeField] private List<GameObject> frontWingPrefabs = new List<GameObject>();
    [SerializeField] private List<GameObject> rearWingPrefabs = new List<GameObject>();
    [SerializeField] private List<WheelSetData> wheelSetPrefabs = new List<WheelSetData>();

    [Header("Current body inside Stand")]
    [SerializeField] private GameObject currentBody;

    [Header("Car In Race Scene > Stand")]
    [SerializeField] private Transform carStand;

    /// <summary>
    /// Mount transform per part type, rebuilt from the current body whenever the body changes.
    /// </summary>
    private readonly Dictionary<CarPartType, Transform> mounts = new Dictionary<CarPartType, Transform>();
    /// <summary>
    /// Part currently under each mount, whether it came with the body or was attached later; a
    /// replacement destroys the entry it supersedes.
    /// </summary>
    private readonly Dictionary<CarPartType, GameObject> installedParts = new Dictionary<CarPartType, GameObject>();

    /// <summary>
    /// Part types that need a mount on the body; this also sets the order of the lookups and of the
    /// detaching in ReplaceBody.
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

    private void Awake()
    {
        if (carStand == null)
        {
            // transform.Find looks only at direct children here, so the stand must sit right under
            // this object.
            carStand = transform.Find("Stand");
        }

        if (carStand == null)
        {
            return;
        }

        // With no body assigned, the stand's first child is taken as the body.
        if (currentBody == null && carStand.childCount > 0)
        {
            currentBody = carStand.GetChild(0).gameObject;
        }

        if (currentBody != null)
        {
            // This order matters: CaptureTemplateParts reads the mounts that CacheMounts fills.
            SnapBodyStandToCarStand(currentBody.transform);
            CacheMounts();
            CaptureTemplateParts();
        }
    }

    private void Start()
    {
        // Awake has already run and cached the mounts, so saved parts can be attached here.
        LoadSavedCar();
    }

    public void LoadSavedCar()
    {
        if (RaceSettingsManager.instance == null)
        {
            return;
        }

        int bodyIndex = RaceSettingsManager.instance.savedBodyIndex;
        int frontIndex = RaceSettingsManager.instance.savedFrontWingIndex;
        int rearIndex = RaceSettingsManager.instance.savedRearWingIndex;
        int wheelSetIndex = RaceSettingsManager.instance.savedWheelSetIndex;

        // A saved index that is out of range or points at a null entry leaves that piece as it is;
        // a body index of -1, for example, keeps the current body.
        if (bodyIndex >= 0 && bodyIndex < bodyPrefabs.Count && bodyPrefabs[bodyIndex] != null)
        {
            // The body is replaced first so the wings and wheels below attach to the new body's
            // mounts; the saved material is applied last for the same reason.
            ReplaceBody(bodyPrefabs[bodyIndex]);
        }

        if (frontIndex >= 0 && frontIndex < frontWingPrefabs.Count && frontWingPrefabs[frontIndex] != null)
        {
            ReplacePart(CarPartType.FWing, frontWingPrefabs[frontIndex], Vector3.zero);
        }

        if (rearIndex >= 0 && rearIndex < rearWingPrefabs.Count && rearWingPrefabs[rearIndex] != null)
        {
            ReplacePart(CarPartType.RWing, rearWingPrefabs[rearIndex], Vector3.zero);
        }

        if (wheelSetIndex >= 0 && wheelSetIndex < wheelSetPrefabs.Count && wheelSetPrefabs[wheelSetIndex] != null)
        {
            ReplaceWheelSet(wheelSetPrefabs[wheelSetIndex]);
        }

        ApplySavedBodyMaterial();
    }

    public void ReplaceBody(GameObject newBodyPrefab)
    {
        if (newBodyPrefab == null || carStand == null)
        {
            return;
        }

        // Parts are lifted out before the old body is destroyed, because destroying a GameObject
        // also destroys its children; keeping world position stops them from jumping while they
        // wait.
        Dictionary<CarPartType, GameObject> detachedParts = new Dictionary<CarPartType, GameObject>();

        foreach (CarPartType partType in MountPartTypes)
        {
            if (installedParts.TryGetValue(partType, out GameObject part) && part != null)
            {
                part.transform.SetParent(null, true);
                detachedParts[partType] = part;
            }
        }

        if (currentBody != null)
        {
            Destroy(currentBody);
        }

        // Instantiating with a parent already places the body under the stand; the snap below then
        // zeroes its local position.
        currentBody = Instantiate(newBodyPrefab, carStand);
        currentBody.name = newBodyPrefab.name;
        // Both maps point into the old body, so they are cleared before being rebuilt from the new
        // one.
        mounts.Clear();
        installedParts.Clear();

        SnapBodyStandToCarStand(currentBody.transform);
        CacheMounts();
        CaptureTemplateParts();

        foreach (KeyValuePair<CarPartType, GameObject> entry in detachedParts)
        {
            // A kept part whose mount does not exist on the new body is destroyed rather than left
            // loose in the scene.
            if (!mounts.TryGetValue(entry.Key, out Transform mount) || mount == null)
            {
                Destroy(entry.Value);
                continue;
            }

            // A kept part takes the place of the part that came with the new body.
            if (installedParts.TryGetValue(entry.Key, out GameObject templatePart))
            {
                Destroy(templatePart);
            }

            // Kept parts are reattached with no extra rotation, so any rotation passed to an
            // earlier ReplacePart call is not carried over.
            AttachPartToMount(entry.Value, mount, Vector3.zero);
            installedParts[entry.Key] = entry.Value;
        }
    }

    public void ReplacePart(CarPartType partType, GameObject newPartPrefab, Vector3 extraRotation)
    {
        if (newPartPrefab == null || currentBody == null)
        {
            return;
        }

        if (!mounts.TryGetValue(partType, out Transform mount) || mount == null)
        {
            return;
        }

        // The old part is destroyed before the new prefab is checked, so a prefab without a
        // Transform child leaves the mount empty.
        if (installedParts.TryGetValue(partType, out GameObject currentPart) && currentPart != null)
        {
            Destroy(currentPart);
        }

        // Instantiated without a parent; AttachPartToMount does the parenting and placement.
        GameObject newPart = Instantiate(newPartPrefab);
        newPart.name = newPartPrefab.name;

        if (newPart.transform.Find("Transform") == null)
        {
            Destroy(newPart);
            return;
        }

        AttachPartToMount(newPart, mount, extraRotation);
        installedParts[partType] = newPart;
    }

    /// <summary>
    /// Each wheel goes through ReplacePart on its own, so a missing mount or prefab for one wheel
    /// does not stop the others.
    /// </summary>
    private void ReplaceWheelSet(WheelSetData wheelSet)
    {
        if (wheelSet == null)
        {
            return;
        }

        ReplacePart(CarPartType.FRWheel, wheelSet.frWheelPrefab, Vector3.zero);
        ReplacePart(CarPartType.FLWheel, wheelSet.flWheelPrefab, Vector3.zero);
        ReplacePart(CarPartType.RRWheel, wheelSet.rrWheelPrefab, Vector3.zero);
        ReplacePart(CarPartType.RLWheel, wheelSet.rlWheelPrefab, Vector3.zero);
    }

    private void CacheMounts()
    {
        mounts.Clear();

        if (currentBody == null)
        {
            return;
        }

        foreach (CarPartType partType in MountPartTypes)
        {
            // Enum names are used as child names, so FWing is looked up as a direct child called
            // "FWing"; mounts that are absent are left out of the map.
            Transform mount = currentBody.transform.Find(partType.ToString());

            if (mount != null)
            {
                mounts[partType] = mount;
            }
        }
    }

    private void CaptureTemplateParts()
    {
        installedParts.Clear();

        foreach (CarPartType partType in MountPartTypes)
        {
            if (mounts.TryGetValue(partType, out Transform mount) && mount != null && mount.childCount > 0)
            {
                // Only the first child of each mount is recorded as its installed part.
                installedParts[partType] = mount.GetChild(0).gameObject;
            }
        }
    }

    private void AttachPartToMount(GameObject partInstance, Transform mount, Vector3 extraRotation)
    {
        if (partInstance == null || mount == null)
        {
            return;
        }

        // The child named Transform marks the point on the part that should land on the mount.
        Transform pointTransform = partInstance.transform.Find("Transform");

        if (pointTransform == null)
        {
            Destroy(partInstance);
            return;
        }

        // Local values are kept, so the part's placement is set only by the lines below.
        partInstance.transform.SetParent(mount, false);

        // Inverting the marker's local rotation and moving the part by the opposite of its rotated
        // local position puts the marker exactly at the mount's origin with the mount's
        // orientation; for example, a marker at (0, 0.5, 0) with no rotation gives the part a
        // local position of (0, -0.5, 0).
        Quaternion correctionRotation = Quaternion.Inverse(pointTransform.localRotation);
        Vector3 alignedPosition = -(correctionRotation * pointTransform.localPosition);

        partInstance.transform.localRotation = correctionRotation;
        partInstance.transform.localPosition = alignedPosition;
        // The alignment math above assumes unit scale on the part root, which this line sets.
        partInstance.transform.localScale = Vector3.one;
        // Because it is applied after alignment, the extra rotation turns the part about its own
        // origin, so the marker stays on the mount only if it sits at that origin.
        partInstance.transform.localRotation *= Quaternion.Euler(extraRotation);
    }

    private void SnapBodyStandToCarStand(Transform bodyRoot)
    {
        if (carStand == null || bodyRoot == null)
        {
            return;
        }

        // Only position is reset; the body keeps its own local rotation and scale.
        bodyRoot.SetParent(carStand, false);
        bodyRoot.localPosition = Vector3.zero;
    }

    private void ApplySavedBodyMaterial()
    {
        if (RaceSettingsManager.instance == null)
        {
            return;
        }

        if (RaceSettingsManager.instance.bodyMaterial == null)
        {
            return;
        }

        if (currentBody == null || currentBody.transform.childCount == 0)
        {
            return;
        }

        // The body's first child is tried first; GetComponentInChildren then searches the body
        // itself and all its children.
        Renderer targetRenderer = currentBody.transform.GetChild(0).GetComponent<Renderer>();

        if (targetRenderer == null)
        {
            targetRenderer = currentBody.GetComponentInChildren<Renderer>();
        }

        if (targetRenderer != null)
        {
            // Renderer.material replaces the first material slot of that renderer.
            targetRenderer.material = RaceSettingsManager.instance.bodyMaterial;
        }
    }
}
