/*
 * Handles one racer's start and finish. After EnableRaceInput and ActivateGreenLight are called
 * from outside, the first key press in Update decides between a false start and a timed launch. A
 * valid start records the reaction time and starts the body's motion, sound and jet effect;
 * FinishRace later reports the race time and the total with the reaction time added. A false start
 * flags RaceManager and shows a UI panel after a delay.
 */
using System.Collections;
using UnityEngine;

public class RacerScript : MonoBehaviour
{
    [Header("Racer Info")]
    public int racerId = 1;

    [Header("References")]
    public LightsManager lightManager;

    [SerializeField] private NotificationsManager notificiationsManager;
    public GameObject messagePanel;
    public TMPro.TMP_Text messageText;

    private bool startHandled = false;
    public bool greenLightActive = false;
    bool inputEnabled = false;
    private bool raceStarted = false;
    public bool raceFinished = false;
    public float raceTime;
    public GameObject body;
    public ParticleSystem JetPS;
    public AudioManager audioManager;

    [SerializeField] private GameObject UI;

    private float greenLightTime = -1f;
    public float reactionTime = -1f;
    private float startTime = -1f;

    /// <summary>
    /// Each access calls GetComponent again and yields null if no CustomBody is on this object.
    /// </summary>
    public CustomBody rb => GetComponent<CustomBody>();

    void Start()
    {
        // One run is counted off each time a race scene starts; the after-race buttons read this
        // count to choose between Continue and Reset.
        RaceSettingsManager.instance.amountOfRuns--;

        if (messagePanel != null)
        {
            messagePanel.SetActive(false);
        }

        // Uses a fixed path of three first children under body, so that chain must exist.
        body.transform.GetChild(0).GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material = RaceSettingsManager.instance.bodyMaterial;
    }

    void Update()
    {
        // startHandled makes the first key press final; later presses, and any press before input
        // is enabled, are ignored.
        if (startHandled || !inputEnabled)
        {
            return;
        }

        if (Input.anyKeyDown)
        {
            if (!greenLightActive)
            {
                startHandled = true;

                string message;

                if (LanguageManager.Instance != null && LanguageManager.Instance.isGreek)
                {
                    message = "Έκανες άκυρη εκκίνηση";
                }
                else
                {
                    message = "You have performed a false start";
                }

                notificiationsManager.instance.ShowCustom(message);
                HandleFalseStart();
            }
            else
            {
                HandleValidStart();
                // For example, a green light at 10.00 s and a key press at 10.25 s give a reaction
                // time of 0.25 s.
                reactionTime = Time.time - greenLightTime;
                startTime = Time.time;
                raceStarted = true;
                startHandled = true;
                notificiationsManager.instance.ShowReactionTime(reactionTime);
            }
        }
    }

    public void FinishRace()
    {
        // Only one finish counts per valid start.
        if (!raceStarted || raceFinished) return;

        raceFinished = true;

        float fullTime = Time.time - startTime;

        raceTime = fullTime;
        notificiationsManager.instance.ShowRaceTime(fullTime);
        // The total is race time plus reaction time; for example, 8.50 s + 0.25 s = 8.75 s.
        notificiationsManager.instance.ShowTotalTime(fullTime + reactionTime);
    }

    void HandleFalseStart()
    {
        RaceManager.instance.falseStart = true;

        StartCoroutine(ShowChartWithDelay());
    }

    IEnumerator ShowChartWithDelay()
    {
        yield return new WaitForSeconds(3);

        // Activates the fourth child of the UI object three seconds after the false start.
        UI.transform.GetChild(3).gameObject.SetActive(true);
    }

    void HandleValidStart()
    {
        StartLaunch();
        // The integer overload of Random.Range excludes its maximum, so this picks sound 1, 2 or
        // 3.
        int launchSoundIndex = Random.Range(1, 4);
        audioManager.PlaySFXAndStopOthers(launchSoundIndex);
        JetPS.Play();
    }

    void StartLaunch()
    {
        if (rb != null)
        {
            rb.StartRace();
        }
    }

    public void EnableRaceInput()
    {
        inputEnabled = true;
    }

    public void ActivateGreenLight()
    {
        greenLightActive = true;
        greenLightTime = Time.time;
    }

    public void ResetGreenLight()
    {
        greenLightActive = false;
        // -1 marks that no green light has been seen.
        greenLightTime = -1f;
    }
}
