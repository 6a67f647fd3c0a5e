/*
 * Rotates a target about one local axis when the user drags over a RawImage, and lets it coast
 * after release. OnDrag turns pixel deltas into degrees and records an angular velocity; Update
 * applies that velocity while no drag is active and damps it toward zero. The other two axes stay
 * at the angles captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RawImage))]
public class UI_StartingScreen_RotateCar : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("Target")]
    [SerializeField] private Transform targetToRotate;

    [Header("Input")]
    [SerializeField] private float degreesPerPixel = 0.2f;
    [SerializeField] private bool useHorizontalDrag = true;

    [Header("Inertia")]
    [SerializeField] private float maxAngularSpeed = 180f; // deg/sec
    [SerializeField] private float damping = 6f;           // higher = stops faster

    [Header("Rotate This Axis")]
    [SerializeField] private bool rotateLocalY = true;
    [SerializeField] private bool rotateLocalX;
    [SerializeField] private bool rotateLocalZ;

    private RawImage rawImage;
    private bool isDragging;
    private float currentAngle;
    private float angularVelocity;

    private float lockedX;
    private float lockedY;
    private float lockedZ;

    private void Awake()
    {
        rawImage = GetComponent<RawImage>();
        if (rawImage == null) return;

        // raycastTarget is forced on so drag events reach this image.
        rawImage.raycastTarget = true;

        if (targetToRotate != null)
        {
            Vector3 euler = targetToRotate.localEulerAngles;
            lockedX = NormalizeAngle(euler.x);
            lockedY = NormalizeAngle(euler.y);
            lockedZ = NormalizeAngle(euler.z);

            // Axis priority is X, then Y, then Z, matching ApplyRotation.
            if (rotateLocalX) currentAngle = lockedX;
            else if (rotateLocalY) currentAngle = lockedY;
            else currentAngle = lockedZ;

            ApplyRotation();
        }
    }

    /// <summary>
    /// Clearing the velocity stops a re-enabled target from resuming a coast.
    /// </summary>
    private void OnDisable()
    {
        isDragging = false;
        angularVelocity = 0f;
    }

    private void Update()
    {
        if (targetToRotate == null) return;

        if (!isDragging && Mathf.Abs(angularVelocity) > 0.01f)
        {
            float dt = Time.unscaledDeltaTime;
            currentAngle += angularVelocity * dt;
            ApplyRotation();

            // Smooth coast-to-stop
            float t = 1f - Mathf.Exp(-damping * dt);
            angularVelocity = Mathf.Lerp(angularVelocity, 0f, t);

            // Snapping below 0.05 ends the exponential decay, which would otherwise never reach
            // zero.
            if (Mathf.Abs(angularVelocity) < 0.05f)
                angularVelocity = 0f;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (targetToRotate == null) return;

        // The vertical delta is negated. Example: with 0.2 degrees per pixel, a 10-pixel drag
        // turns the target 2 degrees.
        float delta = (useHorizontalDrag ? eventData.delta.x : -eventData.delta.y) * degreesPerPixel;
        currentAngle += delta;
        ApplyRotation();

        // The dt floor avoids dividing by zero. Example: 2 degrees in 1/60 s gives 120 deg/s,
        // which is under the 180 deg/s cap and is kept as the coast speed.
        float dt = Mathf.Max(Time.unscaledDeltaTime, 0.0001f);
        angularVelocity = Mathf.Clamp(delta / dt, -maxAngularSpeed, maxAngularSpeed);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
    }

    private void ApplyRotation()
    {
        if (targetToRotate == null) return;

        float x = lockedX;
        float y = lockedY;
        float z = lockedZ;

        if (rotateLocalX) x = currentAngle;
        else if (rotateLocalY) y = currentAngle;
        else if (rotateLocalZ) z = currentAngle;

        targetToRotate.localRotation = Quaternion.Euler(x, y, z);
    }

    /// <summary>
    /// Maps an angle into the range -180 to 180, so 270 becomes -90.
    /// </summary>
    private float NormalizeAngle(float angle)
    {
        while (angle > 180f) angle -= 360f;
        while (angle < -180f) angle += 360f;
        return angle;
    }
}
