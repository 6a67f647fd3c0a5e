/*
 * Binds a slider to AudioManager's SFX volume while enabled. OnEnable sets the slider's range,
 * loads the current volume, subscribes and tints the slider's graphics. OnDisable unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StartingScreen_SFXSlider : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private Slider volumeSlider;

    [Header("Visuals")]
    [SerializeField] private Graphic[] sliderGraphicsToTint;
    [SerializeField] private Color activeColor = Color.white;

    [Header("Slider Range")]
    [SerializeField] private float minSliderValue = 0.001f;
    [SerializeField] private float maxSliderValue = 1f;

    private void OnEnable()
    {
        if (volumeSlider == null || AudioManager.instance == null)
        {
            Debug.LogWarning("SFX slider is missing a reference.");
            return;
        }

        volumeSlider.minValue = minSliderValue;
        volumeSlider.maxValue = maxSliderValue;
        // SetValueWithoutNotify, together with adding the listener afterwards, keeps the loaded
        // value from being written back to AudioManager.
        volumeSlider.SetValueWithoutNotify(AudioManager.instance.GetSFXVolume());
        // The listener is added on every enable and removed on every disable, so it never stacks.
        volumeSlider.onValueChanged.AddListener(OnSliderChanged);
        SetSliderVisualState();
    }

    private void OnDisable()
    {
        if (volumeSlider != null)
        {
            volumeSlider.onValueChanged.RemoveListener(OnSliderChanged);
        }
    }

    private void OnSliderChanged(float value)
    {
        if (AudioManager.instance != null)
        {
            AudioManager.instance.SetSFXVolume(value);
        }
    }

    /// <summary>
    /// Every non-null graphic in the array takes activeColor; null entries are skipped.
    /// </summary>
    private void SetSliderVisualState()
    {
        if (sliderGraphicsToTint == null) return;

        for (int i = 0; i < sliderGraphicsToTint.Length; i++)
        {
            if (sliderGraphicsToTint[i] != null)
            {
                sliderGraphicsToTint[i].color = activeColor;
            }
        }
    }
}
