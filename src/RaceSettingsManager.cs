/*
 * Keeps a single settings object alive across scene loads. The menu fills it with car part
 * indices, the body material, weather, run count and options, and the race scene reads them
 * through the static instance. A copy created when the scene is loaded again destroys itself, so
 * the first object's values survive.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries the car and race choices from the menu into the race scene.
/// </summary>
public class RaceSettingsManager : MonoBehaviour
{
    public static RaceSettingsManager instance;

    [Header("Intro")]
    public bool introPlayed;

    [Header("Saved Car Parts")]
    public int savedBodyIndex;
    public int savedFrontWingIndex;
    public int savedRearWingIndex;
    public int savedWheelSetIndex;
    public Material bodyMaterial;

    [Header("Race Settings")]
    public float temperature = 20f;
    public float humidity = 50f;
    public bool perfectRun;
    public bool cinematicEntrance = true;

    [Header("Runs")]
    public int amountOfRuns = 1;
    public int amountOfRunsSaved = 1;
    public int raceCount;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            // The early return keeps the duplicate from taking over instance or being marked to
            // persist.
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void SaveValues(TMP_Dropdown temperatureDropdown, TMP_InputField humidityInput, Toggle perfectRunToggle, TMP_Dropdown runsDropdown, Toggle cinematicToggle, Renderer bodyRenderer)
    {
        // Reads the selected option's label as a number, so each label must parse in invariant
        // culture: "25" gives 25, and a label that doesn't parse throws.
        temperature = float.Parse(temperatureDropdown.options[temperatureDropdown.value].text, CultureInfo.InvariantCulture);

        // Humidity text that doesn't parse leaves the previous humidity in place instead of
        // failing.
        if (float.TryParse(humidityInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out float newHumidity))
        {
            humidity = newHumidity;
        }

        perfectRun = perfectRunToggle.isOn;
        cinematicEntrance = cinematicToggle.isOn;
        amountOfRuns = int.Parse(runsDropdown.options[runsDropdown.value].text, CultureInfo.InvariantCulture);
        // Stores the chosen count twice and starts raceCount again from zero for the new set of
        // runs.
        amountOfRunsSaved = amountOfRuns;
        raceCount = 0;
        bodyMaterial = bodyRenderer.material;
    }

    public void SetCarPartIndex(CarPartType partType, int index)
    {
        // A part type with no case here leaves every saved index unchanged.
        switch (partType)
        {
            case CarPartType.Body:
                savedBodyIndex = index;
                break;
            case CarPartType.FWing:
                savedFrontWingIndex = index;
                break;
            case CarPartType.RWing:
                savedRearWingIndex = index;
                break;
            case CarPartType.WheelSet:
                savedWheelSetIndex = index;
                break;
        }
    }
}
