using System.Collections;
using UnityEngine;

public class EndObjectScript : MonoBehaviour
{
    [SerializeField] private LayerMask whatIsCar;
    [SerializeField] private GameObject UI;
    /// <summary>
    /// Each physics step, finds car-layer colliders overlapping this box, using the box's world
    /// bounds and the object's rotation.
    /// </summary>
    private void FixedUpdate()
    {
        // Get boxcollider
        BoxCollider boxCollider = GetComponent<BoxCollider>();

        Collider[] hitColliders = Physics.OverlapBox(boxCollider.bounds.center, boxCollider.bounds.extents, transform.rotation, whatIsCar);

        // Check any object with RacerScript comp hit it
        foreach (Collider collider in hitColliders)
        {
            // Searches parents so that colliders on child objects of the car also count.
            if (collider.GetComponentInParent<RacerScript>() != null)
            {
                RacerScript racer = collider.GetComponentInParent<RacerScript>();

                // A racer that has already finished is not finished again.
                if (racer.raceFinished)
                {
                    continue;
                }

                //Stop race
                racer.FinishRace();

                // Edit Lights
                if (racer.racerId == 1)
                {
                    LightsManager.instance.endRaceLightLane1.gameObject.SetActive(true);
                }
                else
                {
                    LightsManager.instance.endRaceLightLane2.gameObject.SetActive(true);
                }

                // Stop the car
                racer.rb.linearVelocity = Vector3.zero;

                // End Race
                racer.rb.EndRace();

                //Timed show chart
                StartCoroutine(ShowChartWithDelay());
            }
        }
    }

    /// <summary>
    /// After three seconds of scaled time, shows the fourth child of UI, so this depends on the
    /// child order.
    /// </summary>
    private IEnumerator ShowChartWithDelay()
    {
        yield return new WaitForSeconds(3);

        UI.transform.GetChild(3).gameObject.SetActive(true);
    }
}
