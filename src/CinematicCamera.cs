using System.Collections;
using UnityEngine;

/// <summary>
/// Flies the camera through its waypoints when the cinematic entrance is on, otherwise cuts to the
/// last one, and then reports that the cinematic has finished.
/// </summary>
public class CinematicCamera : MonoBehaviour
{
    public event System.Action OnCinematicFinished;

    [Header("Path")]
    [SerializeField] private Transform[] waypoints;
    [SerializeField] private float duration = 4f;

    private void Start()
    {
        StartCoroutine(PlayCinematic());
    }

    private IEnumerator PlayCinematic()
    {
        // Waits one frame, so that RaceManager has subscribed in its Start.
        yield return null;

        if (RaceSettingsManager.instance.cinematicEntrance)
        {
            float segmentDuration = duration / (waypoints.Length - 1);

            for (int i = 1; i < waypoints.Length; i++)
            {
                float time = 0f;

                while (time < segmentDuration)
                {
                    time += Time.deltaTime;
                    float t = Mathf.Clamp01(time / segmentDuration);
                    transform.position = Vector3.Lerp(waypoints[i - 1].position, waypoints[i].position, t);
                    transform.rotation = Quaternion.Slerp(waypoints[i - 1].rotation, waypoints[i].rotation, t);
                    yield return null;
                }
            }
        }

        Transform lastWaypoint = waypoints[waypoints.Length - 1];
        transform.position = lastWaypoint.position;
        transform.rotation = lastWaypoint.rotation;

        OnCinematicFinished?.Invoke();
    }
}
