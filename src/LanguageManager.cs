/*
 * Each TranslatedText pairs a text component with its English and Greek strings. LanguageManager
 * reads the saved flag in Awake and writes the matching string into every entry. TranslateTexts
 * flips the flag, saves it and rewrites all entries.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class TranslatedText
{
    public TMP_Text text;
    public string english;
    public string greek;
}

/// <summary>
/// Shows the scene's fixed texts in English or Greek, as stored under "LanguageIsGreek".
/// </summary>
public class LanguageManager : MonoBehaviour
{
    public static LanguageManager Instance;

    public bool isGreek;

    [Header("Texts")]
    [SerializeField] private TranslatedText[] texts;

    private void Awake()
    {
        Instance = this;
        // Any stored value other than 1 counts as English.
        isGreek = PlayerPrefs.GetInt("LanguageIsGreek", 0) == 1;
        ShowTexts();
    }

    public void TranslateTexts()
    {
        isGreek = !isGreek;
        PlayerPrefs.SetInt("LanguageIsGreek", isGreek ? 1 : 0);
        ShowTexts();
    }

    private void ShowTexts()
    {
        foreach (TranslatedText entry in texts)
        {
            entry.text.text = isGreek ? entry.greek : entry.english;
        }
    }
}
