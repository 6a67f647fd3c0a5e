/*
 * Fills the after-race panel's labels in English or Greek, chosen once at Start from the
 * PlayerPrefs flag LanguageIsGreek. On a false start the stats read zero and a false-start label
 * is shown; otherwise peak velocity, average velocity and race time are copied from the racer's
 * CustomBody. The two language branches mirror each other, so a change to one needs the same
 * change in the other.
 */
using TMPro;
using UnityEngine;

public class UI_AfterRaceText : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI peakV;
    [SerializeField] private TextMeshProUGUI avgV;
    [SerializeField] private TextMeshProUGUI time;
    [SerializeField] private GameObject falseStartGameObject;

    [Header("Race Finished")]
    public TextMeshProUGUI raceFinishedText;
    public TextMeshProUGUI velocityChartText; 
    public TextMeshProUGUI timeAxisText;
    public TextMeshProUGUI velocityAxisText;
    public TextMeshProUGUI resetRaceText;
    public TextMeshProUGUI continueRaceText;
    public TextMeshProUGUI exitRaceText;

    /// <summary>
    /// Found once at Start; a racer must exist in the scene for the branch that reads its stats.
    /// </summary>
    RacerScript racer;
    void Start()
    {
        // A missing key defaults to 0, which selects English.
        bool isGreek = PlayerPrefs.GetInt("LanguageIsGreek", 0) == 1;

        racer = FindObjectOfType<RacerScript>();

        if (isGreek)
        {
            raceFinishedText.text = "ΤΕΛΟΣ ΑΓΩΝΑ";
            velocityChartText.text = "Γράφημα Ταχύτητας";
            timeAxisText.text = "Χρόνος (s)";
            velocityAxisText.text = "Ταχύτητα (m/s)";

            resetRaceText.text = "ΕΠΑΝΑΦΟΡΑ";
            continueRaceText.text = "ΣΥΝΕΧΕΙΑ";
            exitRaceText.text = "ΕΞΟΔΟΣ";

            // RaceManager.instance must already exist when this panel starts.
            if (RaceManager.instance.falseStart)
            {
                peakV.text = "Μέγιστη Ταχύτητα: <color=#8B0000>0m/s</color>";
                avgV.text = "Μέση Ταχύτητα: <color=#8B0000>0m/s</color>";
                time.text = "Χρόνος Αγώνα: <color=#8B0000>0s</color>";

                // The false-start label is switched on only in this case.
                falseStartGameObject.SetActive(true);
                falseStartGameObject.GetComponent<TextMeshProUGUI>().text = "<color=#8B0000>ΑΚΥΡΗ</color> ΕΚΚΙΝΗΣΗ!";
            }
            else
            {

                // Stats are written only if the body has stopped (speed at most 0.01 m/s, since
                // 0.01² = 0.0001) and its race is no longer running; because this runs once at
                // Start, the labels otherwise keep their existing text.
                if (racer.rb.linearVelocity.sqrMagnitude <= 0.0001f && !racer.rb.raceRunning)
                {
                    // F2 gives two decimals, so 12.3456 becomes 12.35; the race time uses F3 for
                    // three.
                    peakV.text = "Μέγιστη Ταχύτητα: <color=#8B0000>" + racer.rb.peakVelocity.ToString("F2") + "m/s</color>";
                    avgV.text = "Μέση Ταχύτητα: <color=#8B0000>" + racer.rb.averageVelocity.ToString("F2") + "m/s</color>";
                    time.text = "Χρόνος Αγώνα: <color=#8B0000>" + racer.rb.raceTime.ToString("F3") + "s</color>";
                }
            }


        }
        else
        {
            raceFinishedText.text = "RACE FINISHED";
            velocityChartText.text = "Velocity Chart";
            timeAxisText.text = "Time (s)";
            velocityAxisText.text = "Velocity (m/s)";

            resetRaceText.text = "RESET";
            continueRaceText.text = "CONTINUE";
            exitRaceText.text = "EXIT";

            if (RaceManager.instance.falseStart)
            {
                peakV.text = "Peak Velocity: <color=#8B0000>0m/s</color>";
                avgV.text = "Average Velocity: <color=#8B0000>0m/s</color>";
                time.text = "Race Time: <color=#8B0000>0s</color>";

                falseStartGameObject.SetActive(true);
                falseStartGameObject.GetComponent<TextMeshProUGUI>().text = "<color=#8B0000>FALSE</color> START!";
            }
            else
            {
                // Same stop check as in the Greek branch.
                if (racer.rb.linearVelocity.sqrMagnitude <= 0.0001f && !racer.rb.raceRunning)
                {
                    peakV.text = "Peak Velocity: <color=#8B0000>" + racer.rb.peakVelocity.ToString("F2") + "m/s</color>";
                    avgV.text = "Average Velocity: <color=#8B0000>" + racer.rb.averageVelocity.ToString("F2") + "m/s</color>";
                    time.text = "Race Time: <color=#8B0000>" + racer.rb.raceTime.ToString("F3") + "s</color>";
                }
            }
        }

    }


}
