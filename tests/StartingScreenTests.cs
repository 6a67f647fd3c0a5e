/*
 * Runs the menu scene through the host: the intro, music and click sounds, the opening fade, the
 * cross-fades between panels, the lobby panels, volume and language settings, the car creator's
 * tabs, parts, colours and preview, and the race settings saved for the race. Most tests first
 * wait 0.6 s so that the opening fade no longer holds the buttons, and wait 0.3 s after each panel
 * change so that its fade has ended. Results are read from scene objects found by name and from
 * RaceSettingsManager's saved fields. Audio objects made after the intro survive a scene reload.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartingScreenTests : GameTest
{
    [Fact]
    public void IntroPlaysOnceThenStartsTheMusic()
    {
        Start("Starting Screen");
        Do("wait 0.1");
        Assert.NotNull(Find("AnimationScreen"));
        // During the intro there is no AudioManager yet; by 7.6 s the intro is gone and BGMSource
        // loops MenuMusic.
        Assert.Null(Find("AudioManager"));

        Do("wait 7.5");
        Assert.Null(Find("AnimationScreen"));
        AudioSource music = Get<AudioSource>("BGMSource");
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal("MenuMusic", music.clip.name);

        // Reloading the scene neither replays the intro nor makes a second music source: the same
        // AudioSource is found.
        SceneManager.LoadScene("Starting Screen");
        Do("wait 0.1");
        Assert.Null(Find("AnimationScreen"));
        Assert.Same(music, Get<AudioSource>("BGMSource"));
    }

    [Fact]
    public void ClicksSoundOnceTheIntroIsDoneAndAgainAfterARace()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click StartButton", "wait 7", "click CarCreatorNext", "wait 0.3");
        AudioSource sfx = Get<AudioSource>("SFXSource");
        // Only one click is heard: the StartButton click at 0.6 s falls inside the intro and is
        // silent, while CarCreatorNext comes after it.
        Assert.Equal(new[] { "Click" }, sfx.played.ConvertAll(clip => clip.name));

        Do("set CinematicToggle false", "click StartRaceButton", "wait 8", "key", "wait 1.5", "key");
        WaitUntil(() => Find("Results") != null);
        Do("click ExitButton", "wait 0.6");
        // Counting before the next click makes the check read the first sound played after
        // returning to the menu.
        int clicks = sfx.played.Count;
        Do("click SettingsButton");
        Assert.Equal("Click", sfx.played[clicks].name);
    }

    [Fact]
    public void FadeInHoldsTheButtonsForHalfASecond()
    {
        Start("Starting Screen");
        Do("wait 0.1");
        // At 0.1 s the screen is still nearly black, and a click now is not acted on: 0.5 s later
        // the start screen is still shown.
        Assert.InRange(Get<Image>("BlackScreen").color.a, 0.9f, 1f);

        Do("click SettingsButton", "wait 0.5");
        Assert.NotNull(Find("StartScreen"));
        Assert.Null(Find("Settings"));

        // By 1.6 s the black is gone and the same click opens Settings.
        Do("wait 1");
        Assert.Equal(0f, Get<Image>("BlackScreen").color.a);
        Do("click SettingsButton", "wait 0.3");
        Assert.NotNull(Find("Settings"));
    }

    [Fact]
    public void MenuPanelsFadeIntoEachOther()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click SettingsButton", "wait 0.05");
        // 0.05 s into the switch the start screen is partly faded.
        Assert.InRange(Get<CanvasGroup>("StartScreen").alpha, 0.01f, 0.99f);

        // JoinLobbyButton, clicked on the panel that is fading out, leads nowhere; Settings
        // finishes fading in.
        Do("click JoinLobbyButton", "wait 0.3");
        Assert.Null(Find("StartScreen"));
        Assert.Null(Find("JoinLobby"));
        Assert.Equal(1f, Get<CanvasGroup>("Settings").alpha);

        Do("click SettingsBack", "wait 0.3");
        Assert.NotNull(Find("StartScreen"));
        Assert.Null(Find("Settings"));
    }

    [Fact]
    public void LobbyCodeIsNewEachTimeThePanelOpens()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click CreateLobbyButton", "wait 0.3");
        string first = Text("LobbyCodeText");
        // The code is seven capital letters or digits after a newline and a space.
        Assert.Matches(new Regex("^LOBBY CODE:\n [0-9A-Z]{7}$"), first);

        Do("click CreateLobbyBack", "wait 0.3", "click CreateLobbyButton", "wait 0.3");
        Assert.NotEqual(first, Text("LobbyCodeText"));
    }

    [Fact]
    public void JoinLobbyNeedsASearchFirst()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click JoinLobbyButton", "wait 0.3");
        // Until a search, the join button is grey and the search result invisible, and clicking
        // join leaves the panel open.
        Assert.Equal(Color.gray, Get<Image>("JoinButton").color);
        Assert.Equal(0f, Get<Image>("SearchResult").color.a);

        Do("click JoinButton", "wait 0.3");
        Assert.NotNull(Find("JoinLobby"));

        // A search shows the Check sprite and whitens the join button, after which join goes on to
        // CreateLobby.
        Do("click SearchButton");
        Assert.Equal("Check", Get<Image>("SearchResult").sprite.name);
        Assert.Equal(1f, Get<Image>("SearchResult").color.a);
        Assert.Equal(Color.white, Get<Image>("JoinButton").color);

        Do("click JoinButton", "wait 0.3");
        Assert.NotNull(Find("CreateLobby"));
    }

    [Fact]
    public void VolumeSlidersSetAndKeepTheVolumes()
    {
        Start("Starting Screen");
        // Waiting 7.6 s passes the intro, so BGMSource exists when the sliders are set.
        Do("wait 7.6", "click SettingsButton", "wait 0.3", "set BGMSlider 0.3", "set SFXSlider 0.4");
        Assert.Equal(0.3f, Get<AudioSource>("BGMSource").volume);
        Assert.Equal(0.4f, Get<AudioSource>("SFXSource").volume);

        Do("click SettingsBack", "wait 0.3", "click SettingsButton", "wait 0.3");
        // Reopening Settings shows the sliders at the stored volumes.
        Assert.Equal(0.3f, Get<Slider>("BGMSlider").value);
        Assert.Equal(0.4f, Get<Slider>("SFXSlider").value);

        Do("click SettingsBack", "wait 0.3");
        Assert.Equal("Click", Get<AudioSource>("SFXSource").played[^1].name);
    }

    [Fact]
    public void LanguageToggleSwapsTheFlagAndTheTexts()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click SettingsButton", "wait 0.3", "set LanguageToggle true");
        Assert.Equal("GreekFlag", Get<Image>("LanguageToggle").sprite.name);
        Assert.Equal("ΡΥΘΜΙΣΕΙΣ", Text("SettingsTitle"));

        // The language choice also applies to other panels and survives reopening Settings;
        // clicking the toggle then switches back to English.
        Do("click SettingsBack", "wait 0.3", "click CreateLobbyButton", "wait 0.3");
        Assert.StartsWith("ΚΩΔΙΚΟΣ ΛΟΜΠΙ:", Text("LobbyCodeText"));

        Do("click CreateLobbyBack", "wait 0.3", "click SettingsButton", "wait 0.3");
        Assert.True(Get<Toggle>("LanguageToggle").isOn);
        Do("click LanguageToggle");
        Assert.Equal("EnglishFlag", Get<Image>("LanguageToggle").sprite.name);
        Assert.Equal("SETTINGS", Text("SettingsTitle"));
    }

    [Fact]
    public void CategoryTabsHoverSelectAndFadeTheirLists()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click StartButton", "wait 0.3");
        Assert.Equal(1f, Get<CanvasGroup>("BodyList").alpha);
        Assert.Null(Find("WheelsList"));
        // The creator opens on the body tab with the wheels list absent.
        Assert.Equal("TabActive", Get<Image>("BodyTab").material.name);

        Do("hover WheelsTab", "wait 0.3");
        Assert.Equal("TabActive", Get<Image>("WheelsTab").material.name);
        Assert.True(Get<Graphic>("WheelsTabLabel").color.r > 0.85f);

        // 0.2 s into the switch both lists are partly visible, and a click on Wheels2Item during
        // the fade is not taken: the saved index stays 0, not 1.
        Do("click WheelsTab", "wait 0.2");
        Assert.InRange(Get<CanvasGroup>("WheelsList").alpha, 0.1f, 0.9f);
        Assert.InRange(Get<CanvasGroup>("BodyList").alpha, 0.1f, 0.9f);
        Do("click Wheels2Item");
        Assert.Equal(0, RaceSettingsManager.instance.savedWheelSetIndex);

        // Hovering BodyTab highlights it without switching lists: the body list is gone and the
        // wheels list stays fully shown.
        Do("wait 0.4", "hover BodyTab", "wait 0.5");
        Assert.Null(Find("BodyList"));
        Assert.Equal(1f, Get<CanvasGroup>("WheelsList").alpha);
        Assert.Equal("TabActive", Get<Image>("BodyTab").material.name);
        Assert.Equal("TabNormal", Get<Image>("RearWingTab").material.name);
    }

    [Fact]
    public void ChosenPartsGoOnThePreviewAndAreSaved()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click StartButton", "wait 0.3");
        // A stray FrontWing2 under Body3's prefab wing mount must not show on the preview, which
        // keeps only FrontWing1.
        new GameObject("FrontWing2").transform.SetParent(Get<UI_StartingScreen_CarItemChanger>("Body3Item").partPrefab.transform.Find("FWing"), false);
        Do("click Body3Item", "wait 0.1");
        Transform body = Find("CarPreview").transform.GetChild(0).GetChild(0);
        Assert.Equal("Body3", body.name);
        Assert.Equal("FrontWing1", body.Find("FWing").GetChild(0).name);

        Do("click FrontWingTab", "wait 0.6", "click FrontWing4Item", "click WheelsTab", "wait 0.6", "click Wheels5Item", "wait 0.1");
        Assert.Equal("FrontWing4", body.Find("FWing").GetChild(0).name);
        Assert.Equal("Wheels5RL", body.Find("RLWheel").GetChild(0).name);
        Assert.Equal(1, body.Find("FWing").childCount);
        RaceSettingsManager saved = RaceSettingsManager.instance;
        // Zero-based saved indexes: Body3 gives 2, FrontWing4 gives 3, the untouched rear wing 0,
        // and Wheels5 gives 4.
        Assert.Equal((2, 3, 0, 4), (saved.savedBodyIndex, saved.savedFrontWingIndex, saved.savedRearWingIndex, saved.savedWheelSetIndex));
    }

    [Fact]
    public void ColourSlotPaintsThePreviewBody()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click StartButton", "wait 0.3", "click ColorTab", "wait 0.6", "click BlueSlot", "wait 0.1");
        // The preview starts on Body1, so the blue slot repaints Body1Mesh.
        Assert.Equal("Blue", Get<MeshRenderer>("Body1Mesh").sharedMaterial.name);
    }

    [Fact]
    public void PartSlotsSwapThePartOnTheModel()
    {
        Start("Starting Screen");
        // Two clicks on the slot leave exactly one FrontWing2 copy on the mount, at zero local
        // position.
        Do("wait 0.6", "click StartButton", "wait 0.3", "click FrontPartSlot", "click FrontPartSlot", "wait 0.1");
        Transform front = Find("FrontPart").transform;
        Assert.Equal(1, front.childCount);
        Assert.Equal("FrontWing2(Clone)", front.GetChild(0).name);
        Assert.Equal(Vector3.zero, front.GetChild(0).localPosition);
    }

    [Fact]
    public void DraggingThePreviewRotatesItAndItCoastsToAStop()
    {
        Start("Starting Screen");
        Do("wait 0.6", "click StartButton", "wait 0.3", "drag CarPreviewImage 10 0");
        Transform preview = Find("CarPreview").transform;
        float afterDrag = preview.localEulerAngles.y;
        // A 10-pixel drag turns the preview 2 to 4.1 degrees; it keeps turning afterwards, then
        // stops between 20 and 25 degrees and stays there.
        Assert.InRange(afterDrag, 2f, 4.1f);

        Do("wait 0.5");
        float coasting = preview.localEulerAngles.y;
        Assert.True(coasting > afterDrag + 10f);

        Do("wait 3");
        float stopped = preview.localEulerAngles.y;
        Do("wait 0.5");
        Assert.Equal(stopped, preview.localEulerAngles.y);
        Assert.InRange(stopped, 20f, 25f);
    }

    [Fact]
    public void RaceSettingsAreSavedForTheRace()
    {
        StartRaceFromMenu("set TemperatureDropdown 0", "set HumidityInput 65", "set PerfectRunToggle true", "set RunsDropdown 2", "set CinematicToggle false");
        Do("wait 0.1");
        RaceSettingsManager saved = RaceSettingsManager.instance;
        // Temperature dropdown index 0 is saved as 15 degrees; the runs dropdown at 2 saves 3 and
        // 2 runs with none done, and the body colour defaults to White.
        Assert.Equal((15f, 65f, true, false), (saved.temperature, saved.humidity, saved.perfectRun, saved.cinematicEntrance));
        Assert.Equal((3, 2, 0), (saved.amountOfRunsSaved, saved.amountOfRuns, saved.raceCount));
        Assert.Equal("White", saved.bodyMaterial.name);
        CustomBody car = Get<CustomBody>("Car");
        // The car receives the same temperature and humidity, with 101325, standard sea-level
        // pressure in pascals, as air pressure.
        Assert.Equal((15f, 65f, 101325f), (car.roomTemperature, car.roomHumidity, car.airPressure));
    }

    [Fact]
    public void HumidityThatIsNotANumberKeepsThePreviousValue()
    {
        StartRaceFromMenu("set HumidityInput wet");
        Do("wait 0.1");
        // A humidity that is not a number leaves the previous 50, and the untouched temperature
        // stays 20.
        Assert.Equal(50f, RaceSettingsManager.instance.humidity);
        Assert.Equal(20f, RaceSettingsManager.instance.temperature);
    }
}
