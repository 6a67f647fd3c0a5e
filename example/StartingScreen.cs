// Host's part: the Starting Screen (menu, car creator, race settings, intro) built in code.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build creates the menu scene: managers, a car preview, the menu panels with translated labels,
/// the intro animation and a black screen. It then links the main UI to them.
/// </summary>
static class StartingScreen
{
    /// <summary>
    /// Ten paints: the names become material names and the strings the color slots send, and the
    /// colors tint the slots.
    /// </summary>
    static readonly (string name, Color color)[] Paints =
    {
        ("White", new Color(1f, 1f, 1f, 1f)), ("Black", new Color(0f, 0f, 0f, 1f)),
        ("Red", new Color(1f, 0f, 0f, 1f)), ("Blue", new Color(0f, 0f, 1f, 1f)),
        ("Green", new Color(0f, 1f, 0f, 1f)), ("Yellow", new Color(1f, 1f, 0f, 1f)),
        ("Orange", new Color(1f, 0.5f, 0f, 1f)), ("Purple", new Color(0.5f, 0f, 0.5f, 1f)),
        ("Pink", new Color(1f, 0.75f, 0.8f, 1f)), ("Gray", new Color(0.5f, 0.5f, 0.5f, 1f))
    };

    /// <summary>
    /// Collects every translatable text made during Build. It is reset at the start of Build and
    /// handed to the language manager at the end, so Say works only between those points.
    /// </summary>
    static List<TranslatedText> texts;

    /// <summary>
    /// Creates a text showing the English string and records it together with both strings.
    /// </summary>
    static TextMeshProUGUI Say(string name, Transform parent, string english, string greek)
    {
        TextMeshProUGUI text = SceneBuilder.Text(name, parent, english);
        texts.Add(new TranslatedText { text = text, english = english, greek = greek });
        return text;
    }

    /// <summary>
    /// Makes a scene button whose label child, named after the button plus Label, is registered for
    /// translation.
    /// </summary>
    static GameObject Button(string name, Transform parent, string english, string greek, Action onClick)
    {
        GameObject go = SceneBuilder.Button(name, parent, onClick);
        Say(name + "Label", go.transform, english, greek);
        return go;
    }

    public static void Build()
    {
        texts = new List<TranslatedText>();
        SceneBuilder.Obj("RaceSettingsManager", null).AddComponent<RaceSettingsManager>();
        LanguageManager language = SceneBuilder.Obj("LanguageManager", null).AddComponent<LanguageManager>();

        GameObject audioGo = SceneBuilder.Obj("AudioManager", null);
        AudioManager audio = audioGo.AddComponent<AudioManager>();
        SceneBuilder.Set(audio, "bgmSource", SceneBuilder.Obj("BGMSource", audioGo.transform).AddComponent<AudioSource>());
        SceneBuilder.Set(audio, "sfxSource", SceneBuilder.Obj("SFXSource", audioGo.transform).AddComponent<AudioSource>());
        SceneBuilder.Set(audio, "bgmClip", new AudioClip { name = "MenuMusic" });
        SceneBuilder.Set(audio, "sfxClips", SceneBuilder.SfxClips());
        // The audio object is deactivated once wired; the animation screen is given this
        // GameObject further down.
        audioGo.SetActive(false);

        Material[] paints = new Material[Paints.Length];
        for (int i = 0; i < paints.Length; i++) paints[i] = new Material { name = Paints[i].name };
        // All car parts use the first paint, White, as their shared material.
        CarParts parts = new CarParts(paints[0]);

        GameObject editorGo = SceneBuilder.Obj("CarEditor", null);
        CarEditor editor = editorGo.AddComponent<CarEditor>();
        SceneBuilder.Set(editor, "availableMaterials", paints);
        GameObject previewGo = SceneBuilder.Obj("CarPreview", editorGo.transform);
        UI_StartingScreen_CarPreviewChanger preview = previewGo.AddComponent<UI_StartingScreen_CarPreviewChanger>();
        Transform stand = SceneBuilder.Obj("Stand", previewGo.transform).transform;
        // Template returns the assembled body. Its child 0 is the mesh object, because Body
        // creates that child first, so the editor gets the object carrying the renderer.
        GameObject previewBody = parts.Template(stand);
        SceneBuilder.Set(preview, "previewStand", stand);
        SceneBuilder.Set(preview, "currentBody", previewBody);
        editor.body = previewBody.transform.GetChild(0).gameObject;

        // The parts model sits at z 500. Its front and back parts use the FWing and RWing mount
        // positions (0, 10, 80) and (0, 25, -70), and its wheel parts sit at z 50 and -50 like the
        // wheel mounts.
        GameObject modelGo = SceneBuilder.Obj("PartsModel", null, new Vector3(0, 0, 500));
        UI_StartingScreen_ChangeCarParts changer = modelGo.AddComponent<UI_StartingScreen_ChangeCarParts>();
        changer.bodyPart = SceneBuilder.Obj("BodyPart", modelGo.transform).transform;
        changer.frontWheelsPart = SceneBuilder.Obj("FrontWheelsPart", modelGo.transform, new Vector3(0, 0, 50)).transform;
        changer.backWheelsPart = SceneBuilder.Obj("BackWheelsPart", modelGo.transform, new Vector3(0, 0, -50)).transform;
        changer.frontPart = SceneBuilder.Obj("FrontPart", modelGo.transform, new Vector3(0, 10, 80)).transform;
        changer.backPart = SceneBuilder.Obj("BackPart", modelGo.transform, new Vector3(0, 25, -70)).transform;

        GameObject mainGo = SceneBuilder.Ui("MainUI", null);
        UI_StartingScreen_MainUI main = mainGo.AddComponent<UI_StartingScreen_MainUI>();
        SceneBuilder.Image("Background", mainGo.transform, new Color(0.1f, 0.1f, 0.15f, 1f));
        Transform panels = SceneBuilder.Ui("Panels", mainGo.transform).transform;
        // Each panel is a child of Panels with a CanvasGroup and a translated title. Creation
        // order fixes each panel's child index, which the deactivation loop below relies on.
        Transform Panel(string name, string english, string greek)
        {
            GameObject panel = SceneBuilder.Ui(name, panels, typeof(CanvasGroup));
            Say(name + "Title", panel.transform, english, greek);
            return panel.transform;
        }

        Transform start = Panel("StartScreen", "MAIN MENU", "ΚΥΡΙΟ ΜΕΝΟΥ");
        // The main menu buttons call the main UI's methods; every later panel has a Back button
        // calling main.Back.
        Button("StartButton", start, "START", "ΕΝΑΡΞΗ", main.StartButton);
        Button("CreateLobbyButton", start, "CREATE LOBBY", "ΔΗΜΙΟΥΡΓΙΑ ΛΟΜΠΙ", main.CreateLobby);
        Button("JoinLobbyButton", start, "JOIN LOBBY", "ΣΥΜΜΕΤΟΧΗ ΣΕ ΛΟΜΠΙ", main.JoinLobby);
        Button("SettingsButton", start, "SETTINGS", "ΡΥΘΜΙΣΕΙΣ", main.Settings);
        Button("ExitButton", start, "EXIT", "ΕΞΟΔΟΣ", main.Exit);

        Transform create = Panel("CreateLobby", "CREATE LOBBY", "ΔΗΜΙΟΥΡΓΙΑ ΛΟΜΠΙ");
        // The lobby code text is only created as a child of the lobby code object; it is not
        // assigned to any field here.
        GameObject code = SceneBuilder.Ui("LobbyCode", create, typeof(UI_StartingScreen_LobbyCode));
        SceneBuilder.Text("LobbyCodeText", code.transform, "");
        Button("CreateLobbyBack", create, "BACK", "ΠΙΣΩ", main.Back);

        Transform join = Panel("JoinLobby", "JOIN LOBBY", "ΣΥΜΜΕΤΟΧΗ ΣΕ ΛΟΜΠΙ");
        UI_StartingScreen_JoinLobby joiner = join.gameObject.AddComponent<UI_StartingScreen_JoinLobby>();
        // The join component gets sprites named Check and Cross, a result image, and the join
        // button's GameObject.
        SceneBuilder.Set(joiner, "checkSprite", new Sprite { name = "Check" });
        SceneBuilder.Set(joiner, "xSprite", new Sprite { name = "Cross" });
        SceneBuilder.Set(joiner, "myImage", SceneBuilder.Image("SearchResult", join, Color.white));
        Button("SearchButton", join, "SEARCH", "ΑΝΑΖΗΤΗΣΗ", joiner.SearchForCode);
        SceneBuilder.Set(joiner, "joinLobbyButton", Button("JoinButton", join, "JOIN", "ΣΥΜΜΕΤΟΧΗ", joiner.JoinLobby));
        Button("JoinLobbyBack", join, "BACK", "ΠΙΣΩ", main.Back);

        // The settings panel holds two volume sliders, each with its own binder type, and the
        // language toggle, each under a translated label.
        Transform settings = Panel("Settings", "SETTINGS", "ΡΥΘΜΙΣΕΙΣ");
        Say("BGMLabel", settings, "Music", "Μουσική");
        VolumeSlider<UI_StartingScreen_BGMSlider>("BGMSlider", settings);
        Say("SFXLabel", settings, "Sound effects", "Ηχητικά εφέ");
        VolumeSlider<UI_StartingScreen_SFXSlider>("SFXSlider", settings);
        Say("LanguageLabel", settings, "Language", "Γλώσσα");
        // The language toggle starts off with the English flag as its background. The swap
        // component gets both flags, the toggle, its background and its checkmark.
        Toggle languageToggle = SceneBuilder.Toggle("LanguageToggle", settings, false);
        Sprite english = new Sprite { name = "EnglishFlag" };
        ((Image)languageToggle.targetGraphic).sprite = english;
        FakeToggleImageSwap swap = languageToggle.gameObject.AddComponent<FakeToggleImageSwap>();
        SceneBuilder.Set(swap, "toggle", languageToggle);
        SceneBuilder.Set(swap, "backgroundImage", languageToggle.targetGraphic);
        SceneBuilder.Set(swap, "image1", english);
        SceneBuilder.Set(swap, "image2", new Sprite { name = "GreekFlag" });
        SceneBuilder.Set(swap, "checkmarkGraphic", languageToggle.graphic);
        Button("SettingsBack", settings, "BACK", "ΠΙΣΩ", main.Back);

        Transform creator = Panel("CarCreator", "CAR CREATOR", "ΔΗΜΙΟΥΡΓΙΑ ΑΥΤΟΚΙΝΗΤΟΥ");
        GameObject tabsGo = SceneBuilder.Ui("Tabs", creator);
        Transform lists = SceneBuilder.Ui("ItemLists", creator).transform;
        // All tabs share one normal and one active material.
        Material tabNormal = new Material { name = "TabNormal" }, tabActive = new Material { name = "TabActive" };
        List<UI_StartingScreen_CategoryTabButton> tabs = new List<UI_StartingScreen_CategoryTabButton>();
        // Tab creates a tab button under Tabs and an item list under ItemLists and links the two.
        // It then adds the tab to the list handed to the tab parent, in creation order: Body,
        // FrontWing, RearWing, Wheels, Color.
        Transform Tab(string name, string english, string greek)
        {
            GameObject tabGo = SceneBuilder.Ui(name + "Tab", tabsGo.transform, typeof(Image));
            UI_StartingScreen_CategoryTabButton tab = tabGo.AddComponent<UI_StartingScreen_CategoryTabButton>();
            GameObject list = SceneBuilder.Ui(name + "List", lists);
            SceneBuilder.Set(tab, "backgroundImage", tabGo.GetComponent<Image>());
            SceneBuilder.Set(tab, "labelGraphic", Say(name + "TabLabel", tabGo.transform, english, greek));
            SceneBuilder.Set(tab, "itemList", list);
            SceneBuilder.Set(tab, "normalBackgroundMaterial", tabNormal);
            SceneBuilder.Set(tab, "activeBackgroundMaterial", tabActive);
            tabs.Add(tab);
            return list.transform;
        }
        Transform bodyList = Tab("Body", "BODY", "ΑΜΑΞΩΜΑ");
        Transform frontList = Tab("FrontWing", "FRONT WING", "ΕΜΠΡΟΣ ΠΤΕΡΥΓΑ");
        Transform rearList = Tab("RearWing", "REAR WING", "ΠΙΣΩ ΠΤΕΡΥΓΑ");
        Transform wheelList = Tab("Wheels", "WHEELS", "ΤΡΟΧΟΙ");
        Transform colorList = Tab("Color", "COLOR", "ΧΡΩΜΑ");
        SceneBuilder.Set(tabsGo.AddComponent<UI_StartingScreen_CategoryTabParent>(), "tabButtons", tabs);

        // Item builds an entry with a frame and a nested icon, sets its part type and zero-based
        // index, and points it at the preview changer.
        UI_StartingScreen_CarItemChanger Item(string name, Transform list, CarPartType type, int index)
        {
            GameObject go = SceneBuilder.Ui(name + "Item", list, typeof(Image));
            Image frame = SceneBuilder.Image(name + "Frame", go.transform, Color.white);
            SceneBuilder.Image(name + "Icon", frame.transform, Color.white);
            UI_StartingScreen_CarItemChanger item = go.AddComponent<UI_StartingScreen_CarItemChanger>();
            item.partType = type;
            item.partIndex = index;
            SceneBuilder.Set(item, "targetPreviewChanger", preview);
            SceneBuilder.Set(item, "itemSprite", new Sprite { name = name + "Sprite" });
            return item;
        }
        // Names count from 1 but indices from 0: i = 0 makes Body1Item with index 0 and prefab
        // Bodies[0].
        for (int i = 0; i < 5; i++)
        {
            int n = i + 1;
            Item("Body" + n, bodyList, CarPartType.Body, i).partPrefab = parts.Bodies[i];
            Item("FrontWing" + n, frontList, CarPartType.FWing, i).partPrefab = parts.FrontWings[i];
            Item("RearWing" + n, rearList, CarPartType.RWing, i).partPrefab = parts.RearWings[i];
            // A wheel item gets all four corner prefabs of its set instead of a single part
            // prefab.
            UI_StartingScreen_CarItemChanger wheels = Item("Wheels" + n, wheelList, CarPartType.WheelSet, i);
            wheels.frWheelPrefab = parts.WheelSets[i].frWheelPrefab;
            wheels.flWheelPrefab = parts.WheelSets[i].flWheelPrefab;
            wheels.rrWheelPrefab = parts.WheelSets[i].rrWheelPrefab;
            wheels.rlWheelPrefab = parts.WheelSets[i].rlWheelPrefab;
        }
        // Makes one color slot per paint, tinted with that color and sending its name to the car
        // editor.
        for (int i = 0; i < Paints.Length; i++)
        {
            GameObject slot = SceneBuilder.Image(Paints[i].name + "Slot", colorList, Paints[i].color).gameObject;
            UI_StartingScreen_ItemSlot itemSlot = slot.AddComponent<UI_StartingScreen_ItemSlot>();
            SceneBuilder.Set(itemSlot, "materialNameToSend", Paints[i].name);
            SceneBuilder.Set(itemSlot, "colorReceiver", editor);
        }

        Transform partSlots = SceneBuilder.Ui("PartSlots", creator).transform;
        void PartSlot(string name, UI_StartingScreen_ItemSlotParts.ItemCategory category, GameObject prefab)
        {
            UI_StartingScreen_ItemSlotParts slot = SceneBuilder.Ui(name + "PartSlot", partSlots, typeof(Image)).AddComponent<UI_StartingScreen_ItemSlotParts>();
            slot.category = category;
            slot.partPrefab = prefab;
            slot.iconImage = slot.GetComponent<Image>();
            slot.iconSprite = new Sprite { name = name + "PartIcon" };
        }
        // All part slots use the second variant, at index 1; the wheel slots take that set's
        // front-right and rear-right wheels.
        PartSlot("Body", UI_StartingScreen_ItemSlotParts.ItemCategory.Body, parts.Bodies[1]);
        PartSlot("FrontWheels", UI_StartingScreen_ItemSlotParts.ItemCategory.FrontWheels, parts.WheelSets[1].frWheelPrefab);
        PartSlot("BackWheels", UI_StartingScreen_ItemSlotParts.ItemCategory.BackWheels, parts.WheelSets[1].rrWheelPrefab);
        PartSlot("Front", UI_StartingScreen_ItemSlotParts.ItemCategory.Front, parts.FrontWings[1]);
        PartSlot("Back", UI_StartingScreen_ItemSlotParts.ItemCategory.Back, parts.RearWings[1]);

        GameObject previewImage = SceneBuilder.Ui("CarPreviewImage", creator, typeof(RawImage));
        // The rotate component on the preview image turns the preview object, which holds the
        // stand and the assembled car.
        SceneBuilder.Set(previewImage.AddComponent<UI_StartingScreen_RotateCar>(), "targetToRotate", previewGo.transform);
        Button("CarCreatorNext", creator, "NEXT", "ΕΠΟΜΕΝΟ", main.GoToSettingsForRace);
        Button("CarCreatorBack", creator, "BACK", "ΠΙΣΩ", main.Back);

        Transform race = Panel("RaceSettings", "RACE SETTINGS", "ΡΥΘΜΙΣΕΙΣ ΑΓΩΝΑ");
        Say("TemperatureLabel", race, "Temperature (°C)", "Θερμοκρασία (°C)");
        // Temperature options run from 15 to 25, so index 5 selects 20; for runs, index 0 selects
        // 1.
        main.temperatureObject = SceneBuilder.Dropdown("TemperatureDropdown", race, 5, "15", "16", "17", "18", "19", "20", "21", "22", "23", "24", "25");
        Say("HumidityLabel", race, "Humidity (%)", "Υγρασία (%)");
        // Humidity starts as the text 50; perfect run starts off and cinematic entrance on.
        main.humidityObject = SceneBuilder.Ui("HumidityInput", race, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        main.humidityObject.text = "50";
        Say("PerfectRunLabel", race, "Perfect run", "Τέλεια εκτέλεση");
        main.perfectRunObject = SceneBuilder.Toggle("PerfectRunToggle", race, false);
        Say("RunsLabel", race, "Runs", "Αγώνες");
        main.amountOfRunsObject = SceneBuilder.Dropdown("RunsDropdown", race, 0, "1", "2", "3", "4", "5");
        Say("CinematicLabel", race, "Cinematic entrance", "Κινηματογραφική είσοδος");
        main.cinematicEntranceObject = SceneBuilder.Toggle("CinematicToggle", race, true);
        Button("StartRaceButton", race, "START RACE", "ΕΝΑΡΞΗ ΑΓΩΝΑ", main.StartRace);
        Button("RaceSettingsBack", race, "BACK", "ΠΙΣΩ", main.Back);

        // The loop starts at 1, leaving only the first panel, StartScreen, active; every later
        // panel starts hidden.
        for (int i = 1; i < panels.childCount; i++) panels.GetChild(i).gameObject.SetActive(false);

        GameObject animGo = SceneBuilder.Ui("AnimationScreen", mainGo.transform);
        UI_StartingScreen_Animation anim = animGo.AddComponent<UI_StartingScreen_Animation>();
        anim.background = SceneBuilder.Image("AnimationBackground", animGo.transform, Color.black).gameObject;
        anim.objectA = SceneBuilder.Rect(SceneBuilder.Image("PanelA", animGo.transform, Color.white).gameObject);
        anim.objectB = SceneBuilder.Rect(SceneBuilder.Image("PanelB", animGo.transform, Color.white).gameObject);
        // Each character names a field on the animation component, so Set throws if a letter has
        // no matching field.
        string letters = "NARQTECH";
        for (int i = 0; i < letters.Length; i++)
        {
            string letter = letters[i].ToString();
            // The letters end 60 units apart on x, centered on 0: index 0 ends at -210 and index 7
            // at 210. Each A copy starts 800 units above its end.
            Vector3 end = new Vector3(-210 + 60 * i, 0, 0);
            SceneBuilder.Set(anim, letter, new LetterMotion
            {
                letterA = SceneBuilder.Rect(SceneBuilder.Text("Letter" + letter + "A", animGo.transform, letter).gameObject),
                letterB = SceneBuilder.Rect(SceneBuilder.Text("Letter" + letter + "B", animGo.transform, letter).gameObject),
                startA = end + new Vector3(0, 800, 0),
                endA = end
            });
        }
        anim.logoA = SceneBuilder.Rect(SceneBuilder.Image("LogoA", animGo.transform, Color.white, new Sprite { name = "LogoA" }).gameObject);
        anim.logoB = SceneBuilder.Rect(SceneBuilder.Image("LogoB", animGo.transform, Color.white, new Sprite { name = "LogoB" }).gameObject);
        SceneBuilder.Set(anim, "audioManager", audioGo);
        // The animation screen is deactivated once built.
        animGo.SetActive(false);

        // Created last under MainUI, the black screen is the last sibling, so it draws over the
        // panels and the animation screen.
        Image black = SceneBuilder.Image("BlackScreen", mainGo.transform, Color.black);
        SceneBuilder.Set(main, "animationScreen", animGo);
        SceneBuilder.Set(main, "carEditor", editor);
        SceneBuilder.Set(main, "previewChanger", preview);
        SceneBuilder.Set(main, "blackScreen", black);
        // This runs after every Say call. ToArray hands over a copy, so texts added later would
        // not reach the manager.
        SceneBuilder.Set(language, "texts", texts.ToArray());
    }

    /// <summary>
    /// Builds a slider from 0.001 to 1 that starts at 1, and adds a binder of type T. The binder's
    /// volumeSlider and sliderGraphicsToTint are set by name, and a gray fill child is the only
    /// graphic to tint.
    /// </summary>
    static void VolumeSlider<T>(string name, Transform parent) where T : MonoBehaviour
    {
        GameObject go = SceneBuilder.Ui(name, parent, typeof(Slider));
        Slider slider = go.GetComponent<Slider>();
        slider.minValue = 0.001f;
        slider.maxValue = 1f;
        slider.value = 1f;
        T binder = go.AddComponent<T>();
        SceneBuilder.Set(binder, "volumeSlider", slider);
        SceneBuilder.Set(binder, "sliderGraphicsToTint", new Graphic[] { SceneBuilder.Image(name + "Fill", go.transform, Color.gray) });
    }
}
