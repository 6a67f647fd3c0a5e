/*
 * Shows Continue while runs remain and Reset once they are used up, and loads a scene for each of
 * the three after-race actions after adjusting the run and race counters in RaceSettingsManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_ButtonsAfterRace : MonoBehaviour
{
    public GameObject ContinueButton;
    public GameObject ResetButton;
    void Start()
    {
        ResetButton.SetActive(false);
        ContinueButton.SetActive(false);
    }
    private void Update()
    {
        // Checked every frame, so the shown button follows any later change to the run count.
        if (RaceSettingsManager.instance.amountOfRuns > 0)
        {
            ResetButton.SetActive(false);
            ContinueButton.SetActive(true);
        }
        else
        {
            ContinueButton.SetActive(false);
            ResetButton.SetActive(true);
        }
    }

    public void ContinueRace()
    {
        // The remaining-run count is lowered again by RacerScript when the race scene starts.
        RaceSettingsManager.instance.raceCount++;
        SceneManager.LoadScene("Game Screen");
    }

    public void ResetRace()
    {
        RaceSettingsManager.instance.raceCount = 0;
        // Restores the full run count from the stored total before replaying.
        RaceSettingsManager.instance.amountOfRuns = RaceSettingsManager.instance.amountOfRunsSaved;
        SceneManager.LoadScene("Game Screen");
    }
    public void Exit()
    {
        RaceSettingsManager.instance.raceCount = 0;
        SceneManager.LoadScene("Starting Screen");
    }
}
