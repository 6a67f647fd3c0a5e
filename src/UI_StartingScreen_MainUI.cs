using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Panels are found by child order under child 1, so reordering the hierarchy changes which panel
/// each button opens.
/// </summary>
public class UI_StartingScreen_MainUI : MonoBehaviour
{
    //get every panel so we can find them
    GameObject startScreen => transform.GetChild(1).GetChild(0).gameObject;
    GameObject createLobby => transform.GetChild(1).GetChild(1).gameObject;
    GameObject joinLobby => transform.GetChild(1).GetChild(2).gameObject;
    GameObject settings => transform.GetChild(1).GetChild(3).gameObject;
    GameObject carCreator => transform.GetChild(1).GetChild(4).gameObject;
    GameObject raceSettings => transform.GetChild(1).GetChild(5).gameObject;

    [SerializeField] private GameObject currentOpenMenu;
    [SerializeField] private float fadeTime = 0.1f;
    private bool transitioning;

    [SerializeField] private GameObject animationScreen;

    [SerializeField] private CarEditor carEditor;
    [SerializeField] private UI_StartingScreen_CarPreviewChanger previewChanger;
    
    //a bunch of things to get it to fade into the game at the start and to load the race scene
    [SerializeField] private Image blackScreen;
    private bool isLoading;
    public bool introDone;

    [Header("Saving Values")]
    public TMP_Dropdown temperatureObject;
    public TMP_InputField humidityObject;
    public Toggle perfectRunObject;
    public TMP_Dropdown amountOfRunsObject;
    public Toggle cinematicEntranceObject;

    public Renderer body;

    private void Start()
    {
        // make it so we start on the main menu panel and not the others for now
        currentOpenMenu = startScreen;
        StartCoroutine(FadeIn());
        introDone = RaceSettingsManager.instance.introPlayed;

        //if we havent played the intro yet, we play it.
        if (RaceSettingsManager.instance.introPlayed == false)
        {
            animationScreen.SetActive(true);
            // The flag is set before the intro runs, so going back to this scene skips the intro.
            RaceSettingsManager.instance.introPlayed = true;
        }
    }

    private void Update()
    {
        // GetKeyDown is true only in the frame a button goes down, so a held button sounds once.
        if(Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1))
        {
            if (introDone)
            {
                AudioManager.instance.PlaySFX(0);
            }
        }
    }

    //Just buttons to move from panel to panel
    public void CreateLobby()
    {
        if (isLoading) return;
        SwitchMenu(createLobby);
    }

    public void JoinLobby()
    {
        if (isLoading) return;
        SwitchMenu(joinLobby);
    }

    public void Settings()
    {
        if (isLoading) return;
        SwitchMenu(settings);
    }

    public void Exit()
    {
        if (isLoading) return;
        Application.Quit();
    }

    public void Back()
    {
        if (isLoading) return;
        SwitchMenu(startScreen);
    }

    public void JoinLobbyFromCode()
    {
        if (isLoading) return;

        SwitchMenu(createLobby);
    }

    public void StartButton()
    {
        if (isLoading) return;
        SwitchMenu(carCreator);
    }

    public void GoToSettingsForRace()
    {
        // Unlike the other buttons, this does not check isLoading.
        SwitchMenu(raceSettings);
    }

    public void StartRace()
    {
        body = carEditor.body.GetComponent<MeshRenderer>();
        // The part renderer must be read before the scene changes, because the car is destroyed on
        // load.
        RaceSettingsManager.instance.SaveValues(temperatureObject, humidityObject, perfectRunObject, amountOfRunsObject, cinematicEntranceObject, body);

        blackScreen.gameObject.SetActive(true);
        // The race scene loads once the fade to black has finished.
        StartCoroutine(FadeOut());
    }

    // code to make the panels transition to eachother
    public void SwitchMenu(GameObject nextMenu)
    {
        // Requests made during a transition are dropped, not queued.
        if (!transitioning)
            StartCoroutine(Transition(nextMenu));
    }

    IEnumerator Transition(GameObject nextMenu)
    {
        transitioning = true;

        var current = GetCanvasGroup(currentOpenMenu);
        var next = GetCanvasGroup(nextMenu);

        float t = 0f;

        // ---------------- PHASE 1: FADE OUT CURRENT ----------------
        while (t < fadeTime)
        {
            t += Time.deltaTime;

            // The alpha can dip slightly below 0 on the last frame. Unity clamps CanvasGroup
            // alpha.
            current.alpha = 1f - (t / fadeTime);

            yield return null;
        }

        // ---------------- SWITCH PANELS ----------------
        currentOpenMenu.SetActive(false);
        nextMenu.SetActive(true);

        next.alpha = 0f;

        // ---------------- PHASE 2: FADE IN NEXT ----------------
        t = 0f;
        while (t < fadeTime)
        {
            t += Time.deltaTime;

            next.alpha = t / fadeTime;

            yield return null;
        }

        // ---------------- ENSURE FINAL STATE ----------------
        next.alpha = 1f;

        //disables transitioning so we can scroll again.
        currentOpenMenu = nextMenu;

        transitioning = false;
    }

    CanvasGroup GetCanvasGroup(GameObject obj)
    {
        CanvasGroup cg = obj.GetComponent<CanvasGroup>();
        if (cg == null)
            cg = obj.AddComponent<CanvasGroup>();

        return cg;
    }


    IEnumerator FadeIn()
    {
        isLoading = true;
        float fadeDuration = 1.5f;
        float loadingDuration = 0.5f;

        float time = 0f;
        Color c = blackScreen.color;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            // Input unlocks 0.5 s into the 1.5 s fade, before the screen is fully visible.
            if(time >= loadingDuration)
            {
                if(isLoading)
                    isLoading = false;
            }

            c.a = 1f - (time / fadeDuration);
            blackScreen.color = c;
            yield return null;
        }

        c.a = 0f;
        blackScreen.color = c;
    }

    IEnumerator FadeOut()
    {
        isLoading = true;
        float fadeDuration = 1.5f;
        float loadingDuration = 0.5f;

        float time = 0f;
        Color c = blackScreen.color;

        while (time < fadeDuration)
        {
            time += Time.deltaTime;

            if (time >= loadingDuration)
            {
                if (isLoading)
                    isLoading = false;
            }

            c.a = (time / fadeDuration);
            blackScreen.color = c;
            yield return null;
        }

        c.a = 1f;
        blackScreen.color = c;
        SceneManager.LoadScene("Game Screen");
    }
}
