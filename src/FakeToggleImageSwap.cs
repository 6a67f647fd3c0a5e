using UnityEngine;
using UnityEngine.UI;

public class FakeToggleImageSwap : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;           // The UI Toggle component

    [SerializeField]
    private Image backgroundImage;   // The Image to change (e.g. the background image)

    [SerializeField]
    private Sprite image1;           // Sprite used when off (unchecked)

    [SerializeField]
    private Sprite image2;           // Sprite used when on (checked)

    [SerializeField]
    private Graphic checkmarkGraphic; // Optional: the checkmark child, if you want to hide it

    private void Awake()
    {
        // If not assigned in Inspector, get the Toggle on this GameObject
        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();
        }

        // If backgroundImage is not set, try to get it from the toggle's targetGraphic
        if (backgroundImage == null)
        {
            // If the target graphic is not an Image, backgroundImage stays null and sprite
            // swapping is skipped.
            Image candidate = toggle.targetGraphic as Image;
            if (candidate != null)
            {
                backgroundImage = candidate;
            }
        }

        // OPTIONAL: Remove the default check graphic so it doesn't interfere
        toggle.graphic = null;

        // If you have a separate checkmark child in a hierarchy and 
        // want to disable it, that can be done here:
        if (checkmarkGraphic != null)
        {
            checkmarkGraphic.gameObject.SetActive(false);
        }
    }

    private void OnEnable()
    {
        // Register the toggle change event
        toggle.onValueChanged.AddListener(OnToggleChanged);
        // Only a stored 1 means on; a missing key or any other value means off.
        bool greek = PlayerPrefs.GetInt("LanguageIsGreek", 0) == 1;
        
        // Set without notifying, since the listener is already registered; a notified change would
        // call the translation service every time the toggle is enabled.
        toggle.SetIsOnWithoutNotify(greek);
        UpdateImage(greek);
    }

    private void OnDisable()
    {
        // Unregister the toggle change event
        toggle.onValueChanged.RemoveListener(OnToggleChanged);
    }

    private void OnToggleChanged(bool isOn)
    {
        // Manually update the background sprite
        UpdateImage(isOn);
        // Flipping still swaps the sprite when no translation service exists.
        if (LanguageManager.Instance != null)
        {
            LanguageManager.Instance.TranslateTexts();
        }
    }

    private void UpdateImage(bool isOn)
    {
        if (backgroundImage == null)
            return;

        // Simple ternary: if isOn is true => image2; else => image1
        backgroundImage.sprite = isOn ? image2 : image1;
    }
}
