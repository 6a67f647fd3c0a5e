/*
 * Binds a UI slider to the background-music volume in AudioManager while enabled. It syncs the
 * slider's position to the stored volume, forwards changes, and tints the slider graphics.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StartingScreen_BGMSlider : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private Slider volumeSlider;

    [Header("Slider Range")]
    [SerializeField] private float minSliderValue = 0.001f;
    [SerializeField] private float maxSliderValue = 1.0f;

    [Header("Visuals")]
    [SerializeField] private Graphic[] sliderGraphicsToTint;
    [SerializeField] private Color activeColor = Color.white;

    private void OnEnable()
    {
        if (volumeSlider == null || AudioManager.instance == null)
        {
            Debug.LogWarning("BGM slider is missing a reference.");
            return;
        }

        volumeSlider.minValue = minSliderValue;
        volumeSlider.maxValue = maxSliderValue;

        // Setting the value without notification keeps this initial sync from calling
        // SetBGMVolume.
        volumeSlider.SetValueWithoutNotify(
            AudioManager.instance.GetBGMVolume()
        );

        volumeSlider.onValueChanged.AddListener(
            OnSliderChanged
        );

        SetSliderVisualState();
    }

    /// <summary>
    /// Removing the listener keeps re-enabling from registering OnSliderChanged twice.
    /// </summary>
    private void OnDisable()
    {
        if (volumeSlider != null)
        {
            volumeSlider.onValueChanged.RemoveListener(
                OnSliderChanged
            );
        }
    }

    private void OnSliderChanged(float value)
    {
        if (AudioManager.instance != null)
        {
            AudioManager.instance.SetBGMVolume(value);
        }
    }

    /// <summary>
    /// Skips null entries, so gaps in the array are tolerated.
    /// </summary>
    private void SetSliderVisualState()
    {
        if (sliderGraphicsToTint == null)
            return;

        for (int i = 0; i < sliderGraphicsToTint.Length; i++)
        {
            if (sliderGraphicsToTint[i] != null)
            {
                sliderGraphicsToTint[i].color = activeColor;
            }
        }
    }

    
}
