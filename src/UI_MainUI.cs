/*
 * Fades a full-screen black image from opaque to clear over 1.5 seconds when the scene starts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class LetterMotion
{
    public RectTransform letterA;
    public RectTransform letterB;
    public Vector3 startA;
    public Vector3 endA;
}

public class UI_MainUI : MonoBehaviour
{
    [SerializeField] private Image blackScreen;
    void Start()
    { 
        blackScreen.gameObject.SetActive(true);

        StartCoroutine(FadeIn());
    }

    IEnumerator FadeIn()
    {
        float time = 0f;
        float duration = 1.5f;

        Color c = blackScreen.color;

        while (time < duration)
        {
            time += Time.deltaTime;
            // Alpha falls linearly, reaching 0.5 at 0.75 s; the last frame can push it below zero,
            // so it is set to exactly 0 after the loop.
            c.a = 1f - (time / duration);
            blackScreen.color = c;
            yield return null;
        }

        c.a = 0f;
        blackScreen.color = c;
    }
}
