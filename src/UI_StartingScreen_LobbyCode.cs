/*
 * Each time the panel is enabled it writes a new random 7-character lobby code into its first
 * child's text, with a Greek or English label chosen by LanguageManager.
 */
using TMPro;
using UnityEngine;

public class UI_StartingScreen_LobbyCode : MonoBehaviour
{
    TextMeshProUGUI myCode => transform.GetChild(0).GetComponent<TextMeshProUGUI>();

    string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public void OnEnable()
    {
        if(LanguageManager.Instance.isGreek)
        {
            myCode.text = "ΚΩΔΙΚΟΣ ΛΟΜΠΙ:\n " + GenerateCode(7);
        }
        else
        {
            myCode.text = "LOBBY CODE:\n " + GenerateCode(7);
        }
    }

    /// <summary>
    /// Each character comes from the 36 in chars; integer Random.Range excludes its maximum, so the
    /// index stays in range.
    /// </summary>
    public string GenerateCode(int length = 7)
    {
        string generatedCode = "";

        for (int i = 0; i < length; i++)
        {
            int index = Random.Range(0, chars.Length);
            generatedCode += chars[index];
        }

        return generatedCode;
    }

}
