/*
 * Runs the pre-race intro and holds per-part tuning lists. When the cinematic camera raises
 * OnCinematicFinished, a panel asks for any key. The next key press shows a get-ready message for
 * secondMessageDuration seconds, then hides the panel, enables the racer's input and starts the
 * light sequence. A static instance points at the active manager, and Awake resets the public
 * falseStart flag.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RaceManager : MonoBehaviour
{
    public static RaceManager instance;

    [Header("References")]
    public CinematicCamera cinematicCamera;

    public GameObject messagePanel;
    public TMP_Text messageText;

    [Header("Messages")]
    [TextArea]
    public string firstMessage = "Press any button to continue...";
    [TextArea]
    public string secondMessage = "Get ready!";

    [Header("Timing")]
    public float secondMessageDuration = 1.5f;

    /// <summary>
    /// This gates Update, so key presses only count after the first message is shown.
    /// </summary>
    private bool waitingForInput = false;

    public LightsManager lightManager;
    public RacerScript racer;
    public bool racersStart = false;
    public bool falseStart = false;
    
    [Header("Body Values")]
    public List<float> body1Values = new List<float> { 0.04f, 0.01f, Mathf.Sqrt(0.000003354016f), 0.035f };
    public List<float> body2Values = new List<float> { 0.032f, 0.085f, Mathf.Sqrt(0.000002841912f), 0.03093f };
    public List<float> body3Values = new List<float> { 0.019f, 0.022f, Mathf.Sqrt(0.000002106174f), 0.03109f };
    public List<float> body4Values = new List<float> { 0.097f, 0.009f, Mathf.Sqrt(0.000002800094f), 0.03057f };
    public List<float> body5Values = new List<float> { 0.116f, 0.083f, Mathf.Sqrt(0.000003054019f), 0.032f };

    [Header("Front Wing Values")]
    public List<float> frontWing1Values = new List<float> { 0.4f, 0.06f, 0.005f };
    public List<float> frontWing2Values = new List<float> { 0.4f, 0.2f, 0.008f };
    public List<float> frontWing3Values = new List<float> { 0.4f, 0.05f, 0.007f };
    public List<float> frontWing4Values = new List<float> { 0.3f, 0.04f, 0.005f };
    public List<float> frontWing5Values = new List<float> { 0.7f, 0.4f, 0.009f };

    [Header("Rear Wing Values")]
    public List<float> rearWing1Values = new List<float> { 0.3f, 0.03f, Mathf.Sqrt(0.000000372178f), 0.008f };
    public List<float> rearWing2Values = new List<float> { 0.5f, 0.3f, Mathf.Sqrt(0.000000315689f), 0.012f };
    public List<float> rearWing3Values = new List<float> { 0.66f, 0.1f, Mathf.Sqrt(0.000000233894f), 0.013f };
    public List<float> rearWing4Values = new List<float> { 0.5f, 0.04f, Mathf.Sqrt(0.000000311026f), 0.015f };
    public List<float> rearWing5Values = new List<float> { 0.3f, 0.2f, Mathf.Sqrt(0.000000339417f), 0.011f };

    [Header("Wheel Values")]
    public List<float> wheel1Values = new List<float> { 0.0141f };
    public List<float> wheel2Values = new List<float> { 0.01405f };
    public List<float> wheel3Values = new List<float> { 0.014f };
    public List<float> wheel4Values = new List<float> { 0.0141f };
    public List<float> wheel5Values = new List<float> { 0.0141f };

    void Awake()
    {
        // Each race scene has its own instance. Any later copy in the same scene destroys itself
        // and skips the rest of Awake.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        falseStart = false;
    }

    void Start()
    {
        if (messagePanel != null)
            messagePanel.SetActive(false);

        if (cinematicCamera != null)
        {
            // Start subscribes here and OnDestroy removes the same handler, so the camera does not
            // keep calling into a destroyed manager.
            cinematicCamera.OnCinematicFinished += StartRaceIntro;
        }

    }

    void OnDestroy()
    {
        if (cinematicCamera != null)
        {
            cinematicCamera.OnCinematicFinished -= StartRaceIntro;
        }
    }
    void Update()
    {
        // anyKeyDown is true only on the frame a key goes down. Clearing the flag first stops
        // further presses during the wait from starting a second intro coroutine.
        if (waitingForInput && Input.anyKeyDown)
        {
            waitingForInput = false;

            StartCoroutine(ContinueRaceIntro());
        }
    }

    /// <summary>
    /// Both message fields are overwritten by the language check, so their Inspector values are
    /// replaced when the intro runs.
    /// </summary>
    void StartRaceIntro()
    {
        messagePanel.SetActive(true);
        if (LanguageManager.Instance != null && LanguageManager.Instance.isGreek)
        {
            firstMessage = "Πατήστε οποιοδήποτε κουμπί για να ξεκινήσετε...";
        }
        else
        {
            firstMessage = "Press any button to continue...";
        }
        messageText.text = firstMessage;

        waitingForInput = true;
    }

    System.Collections.IEnumerator ContinueRaceIntro()
    {
        if (LanguageManager.Instance != null && LanguageManager.Instance.isGreek)
        {
            secondMessage = "Ετοιμαστείτε!";
        }
        else
        {
            secondMessage = "Get ready!";
        }
        messageText.text = secondMessage;
        // WaitForSeconds uses scaled time, so the 1.5 s default stretches or pauses with
        // Time.timeScale.
        yield return new WaitForSeconds(secondMessageDuration);

        messagePanel.SetActive(false);

        StartRace();
    }

    /// <summary>
    /// The racer must be assigned, but the light manager is optional. Without it, input is enabled
    /// and no light sequence runs.
    /// </summary>
    void StartRace()
    {
        racer.EnableRaceInput();

        if (lightManager != null)
            lightManager.StartLightSequence();
    }
}
