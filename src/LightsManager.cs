/*
 * Turns on each start light after a further lightInterval, then holds them all lit for a random
 * time between minHoldTime and maxHoldTime. It then switches them off, shows the green light and
 * tells the racer. The racer's green state is reset first, so a restarted sequence begins from
 * red.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the start lights one after another, then after a random hold turns them out and shows
/// green. The end lights show which lane finished.
/// </summary>
public class LightsManager : MonoBehaviour
{
    public static LightsManager instance;

    [Header("Start Lights")]
    [SerializeField] private Light[] startLights;
    [SerializeField] private Light greenLight;

    [Header("Timing")]
    [SerializeField] private float lightInterval = 1f;
    [SerializeField] private float minHoldTime = 0.5f;
    [SerializeField] private float maxHoldTime = 2f;

    [Header("End Race Lights")]
    public Light endRaceLightLane1;
    public Light endRaceLightLane2;

    [Header("Racer")]
    [SerializeField] private RacerScript racer;

    private void Awake()
    {
        instance = this;
    }

    public void StartLightSequence()
    {
        StartCoroutine(LightSequence());
    }

    private IEnumerator LightSequence()
    {
        racer.ResetGreenLight();

        foreach (Light startLight in startLights)
        {
            // The wait comes before each light, so the first light also waits: with five lights
            // and a 1 s interval, the last one turns on at 5 s.
            yield return new WaitForSeconds(lightInterval);
            startLight.gameObject.SetActive(true);
        }

        yield return new WaitForSeconds(Random.Range(minHoldTime, maxHoldTime));

        foreach (Light startLight in startLights)
        {
            startLight.gameObject.SetActive(false);
        }

        greenLight.gameObject.SetActive(true);
        racer.ActivateGreenLight();
    }
}
