// Host's part: the Game Screen (track, car, lights, race UI and results) built in code.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Build creates every object of the race scene, at the root or under a parent. It then links them
/// through public fields, and through SceneBuilder.Set for fields it sets by name. The links are
/// made only after the objects they point to exist.
/// </summary>
static class GameScreen
{
    public static void Build()
    {
        // One material named White is shared: the settings manager gets it as bodyMaterial, and
        // CarParts paints every body mesh with it.
        Material white = new Material { name = "White" };
        SceneBuilder.Obj("RaceSettingsManager", null).AddComponent<RaceSettingsManager>().bodyMaterial = white;
        // The language manager gets an empty TranslatedText array, so this scene registers no
        // texts for translation.
        SceneBuilder.Set(SceneBuilder.Obj("LanguageManager", null).AddComponent<LanguageManager>(), "texts", new TranslatedText[0]);
        RaceManager race = SceneBuilder.Obj("RaceManager", null).AddComponent<RaceManager>();

        GameObject audioGo = SceneBuilder.Obj("RaceAudioManager", null);
        AudioManager audio = audioGo.AddComponent<AudioManager>();
        // The effect source is a child of the audio manager object, and SfxClips builds a fresh
        // array of four named clips for this scene.
        SceneBuilder.Set(audio, "sfxSource", SceneBuilder.Obj("RaceSFXSource", audioGo.transform).AddComponent<AudioSource>());
        SceneBuilder.Set(audio, "sfxClips", SceneBuilder.SfxClips());

        SceneBuilder.Obj("ChartManager", null).AddComponent<ChartManager>();

        GameObject lightsGo = SceneBuilder.Obj("LightsManager", null);
        LightsManager lights = lightsGo.AddComponent<LightsManager>();
        // Lamp makes a child of the lights manager at a local position, adds a Light and leaves
        // the object inactive, so no lamp is active when the scene starts.
        Light Lamp(string name, Vector3 position)
        {
            GameObject go = SceneBuilder.Obj(name, lightsGo.transform, position);
            Light light = go.AddComponent<Light>();
            go.SetActive(false);
            return light;
        }
        // The three start lamps sit 200 units apart on x, at the same height and depth.
        SceneBuilder.Set(lights, "startLights", new[]
        {
            Lamp("StartLight1", new Vector3(-200, 300, 200)),
            Lamp("StartLight2", new Vector3(0, 300, 200)),
            Lamp("StartLight3", new Vector3(200, 300, 200))
        });
        SceneBuilder.Set(lights, "greenLight", Lamp("GreenLight", new Vector3(0, 200, 200)));
        // The two end lamps sit 300 units apart on x, at z 20000, the same depth as the EndObject
        // trigger built below.
        lights.endRaceLightLane1 = Lamp("EndLightLane1", new Vector3(0, 300, 20000));
        lights.endRaceLightLane2 = Lamp("EndLightLane2", new Vector3(300, 300, 20000));

        GameObject notificationsGo = SceneBuilder.Obj("NotificationsManager", null);
        NotificationsManager notifications = notificationsGo.AddComponent<NotificationsManager>();

        GameObject numbersGo = SceneBuilder.Obj("CalculatingNumbers", null);
        CalculatingNumbers numbers = numbersGo.AddComponent<CalculatingNumbers>();
        // Board creates a world-space TextMeshPro under the numbers object. Each pair differs only
        // in z, the first at 0 and the second at 20000, and the three kinds are stacked at heights
        // 400, 300 and 200.
        TextMeshPro Board(string name, Vector3 position) => SceneBuilder.Obj(name, numbersGo.transform, position).AddComponent<TextMeshPro>();
        numbers.reaction1 = Board("ReactionTime1", new Vector3(-400, 400, 0));
        numbers.reaction2 = Board("ReactionTime2", new Vector3(-400, 400, 20000));
        numbers.race1 = Board("RaceTime1", new Vector3(-400, 300, 0));
        numbers.race2 = Board("RaceTime2", new Vector3(-400, 300, 20000));
        numbers.total1 = Board("TotalTime1", new Vector3(-400, 200, 0));
        numbers.total2 = Board("TotalTime2", new Vector3(-400, 200, 20000));

        Transform path = SceneBuilder.Obj("CameraPath", null).transform;
        Transform Waypoint(string name, Vector3 position, Vector3 euler)
        {
            Transform t = SceneBuilder.Obj(name, path, position).transform;
            t.localRotation = Quaternion.Euler(euler);
            return t;
        }
        // The camera starts at Waypoint1's position; the three waypoints run from z 21000 through
        // z 10000 down to z -500.
        GameObject cameraGo = SceneBuilder.Obj("Camera", null, new Vector3(-600, 400, 21000));
        CinematicCamera cinematic = cameraGo.AddComponent<CinematicCamera>();
        SceneBuilder.Set(cinematic, "waypoints", new[]
        {
            Waypoint("Waypoint1", new Vector3(-600, 400, 21000), new Vector3(20, 150, 0)),
            Waypoint("Waypoint2", new Vector3(-600, 300, 10000), new Vector3(10, 180, 0)),
            Waypoint("Waypoint3", new Vector3(0, 150, -500), new Vector3(10, 0, 0))
        });
        SceneBuilder.Set(cinematic, "duration", 3f);

        // CarParts builds five variants of every part, which go to the loader below; Template
        // assembles a separate car under the stand.
        CarParts parts = new CarParts(white);
        GameObject carGo = SceneBuilder.Obj("Car", null);
        RacerScript racer = carGo.AddComponent<RacerScript>();
        carGo.AddComponent<CustomBody>().unitsPerMeter = 1000f;
        CarLoader loader = carGo.AddComponent<CarLoader>();
        Transform stand = SceneBuilder.Obj("Stand", carGo.transform).transform;
        parts.Template(stand);
        // The collider sits on layer 6, the only bit set in the EndObject mask below: 1 << 6 is
        // 64.
        GameObject colliderGo = SceneBuilder.Obj("CarCollider", carGo.transform);
        colliderGo.layer = 6;
        BoxCollider carBox = colliderGo.AddComponent<BoxCollider>();
        // A center y of 20 with height 40 puts the box bottom at y 0 and its top at y 40. On z it
        // spans -75 to 75, so the jet at z -80 sits just behind it.
        carBox.center = new Vector3(0, 20, 0);
        carBox.size = new Vector3(60, 40, 150);
        ParticleSystem jet = SceneBuilder.Obj("Jet", carGo.transform, new Vector3(0, 20, -80)).AddComponent<ParticleSystem>();
        // The loader gets the variant lists themselves, so index i in each list is the i-th
        // variant built by CarParts.
        SceneBuilder.Set(loader, "bodyPrefabs", parts.Bodies);
        SceneBuilder.Set(loader, "frontWingPrefabs", parts.FrontWings);
        SceneBuilder.Set(loader, "rearWingPrefabs", parts.RearWings);
        SceneBuilder.Set(loader, "wheelSetPrefabs", parts.WheelSets);
        SceneBuilder.Set(loader, "carStand", stand);

        GameObject uiGo = SceneBuilder.Ui("UI", null);
        UI_MainUI mainUI = uiGo.AddComponent<UI_MainUI>();
        SceneBuilder.Set(mainUI, "blackScreen", SceneBuilder.Image("BlackScreen", uiGo.transform, Color.black));
        GameObject messagePanel = SceneBuilder.Image("MessagePanel", uiGo.transform, new Color(0f, 0f, 0f, 0.6f)).gameObject;
        TextMeshProUGUI messageText = SceneBuilder.Text("MessageText", messagePanel.transform, "");
        // Anchors from 0 to 1 on both axes stretch the notifications root over the whole UI.
        RectTransform notificationsRoot = SceneBuilder.Rect(SceneBuilder.Ui("Notifications", uiGo.transform));
        notificationsRoot.anchorMin = new Vector2(0, 0);
        notificationsRoot.anchorMax = new Vector2(1, 1);

        // The results panel is built complete and only deactivated at the end, after all its
        // children and components are attached.
        GameObject resultsGo = SceneBuilder.Ui("Results", uiGo.transform, typeof(Image));
        Transform results = resultsGo.transform;
        UI_AfterRaceText after = resultsGo.AddComponent<UI_AfterRaceText>();
        after.raceFinishedText = SceneBuilder.Text("RaceFinishedText", results, "RACE FINISHED");
        SceneBuilder.Set(after, "peakV", SceneBuilder.Text("PeakVelocityText", results, "Peak Velocity:"));
        SceneBuilder.Set(after, "avgV", SceneBuilder.Text("AverageVelocityText", results, "Average Velocity:"));
        SceneBuilder.Set(after, "time", SceneBuilder.Text("RaceTimeText", results, "Race Time:"));
        GameObject falseStart = SceneBuilder.Text("FalseStartBanner", results, "FALSE START!").gameObject;
        falseStart.SetActive(false);
        SceneBuilder.Set(after, "falseStartGameObject", falseStart);
        after.velocityChartText = SceneBuilder.Text("VelocityChartText", results, "Velocity Chart");

        Transform chartGo = SceneBuilder.Ui("Chart", results, typeof(Image)).transform;
        // The chart component lives on the results object, but the parents it gets for lines and
        // dots are children of Chart.
        UI_ChartCreator chart = resultsGo.AddComponent<UI_ChartCreator>();
        chart.linesParent = SceneBuilder.Rect(SceneBuilder.Ui("ChartLines", chartGo));
        chart.dotsParent = SceneBuilder.Rect(SceneBuilder.Ui("ChartDots", chartGo));
        chart.dotPrefab = ChartPrefab("ChartDot", new Vector2(10, 10));
        chart.linePrefab = ChartPrefab("ChartLine", new Vector2(1, 3));
        after.timeAxisText = SceneBuilder.Text("TimeAxisText", chartGo, "Time (s)");
        after.velocityAxisText = SceneBuilder.Text("VelocityAxisText", chartGo, "Velocity (m/s)");

        UI_ButtonsAfterRace buttons = resultsGo.AddComponent<UI_ButtonsAfterRace>();
        // Methods of the buttons component become the click actions; the exit button is kept only
        // as a local, to parent its label.
        buttons.ContinueButton = SceneBuilder.Button("ContinueButton", results, buttons.ContinueRace);
        buttons.ResetButton = SceneBuilder.Button("ResetButton", results, buttons.ResetRace);
        GameObject exitButton = SceneBuilder.Button("ExitButton", results, buttons.Exit);
        after.continueRaceText = SceneBuilder.Text("ContinueButtonLabel", buttons.ContinueButton.transform, "CONTINUE");
        after.resetRaceText = SceneBuilder.Text("ResetButtonLabel", buttons.ResetButton.transform, "RESET");
        after.exitRaceText = SceneBuilder.Text("ExitButtonLabel", exitButton.transform, "EXIT");
        resultsGo.SetActive(false);

        // The trigger sits at z 20000 with its box center moved 1000 forward and a depth of 2000.
        // It therefore covers world z 20000 to 22000, and x and y from -200 to 200.
        GameObject endGo = SceneBuilder.Obj("EndObject", null, new Vector3(0, 0, 20000));
        BoxCollider endBox = endGo.AddComponent<BoxCollider>();
        endBox.center = new Vector3(0, 0, 1000);
        endBox.size = new Vector3(400, 400, 2000);
        EndObjectScript end = endGo.AddComponent<EndObjectScript>();
        // The mask 1 << 6 matches only objects on layer 6, the car collider's layer.
        SceneBuilder.Set(end, "whatIsCar", (LayerMask)(1 << 6));
        SceneBuilder.Set(end, "UI", uiGo);

        // The notification template is a root-level UI object with a CanvasGroup and an Image,
        // sized 320 by 50. It is passed to MarkAsset before the manager receives it as its prefab.
        GameObject itemGo = SceneBuilder.Ui("NotificationItem", null, typeof(CanvasGroup), typeof(Image));
        SceneBuilder.Rect(itemGo).sizeDelta = new Vector2(320, 50);
        NotificationItem item = itemGo.AddComponent<NotificationItem>();
        SceneBuilder.Set(item, "messageText", SceneBuilder.Text("NotificationText", itemGo.transform, ""));
        SceneBuilder.Set(item, "backgroundImage", itemGo.GetComponent<Image>());
        PlayerLoop.MarkAsset(itemGo);
        SceneBuilder.Set(notifications, "notificationsRoot", notificationsRoot);
        SceneBuilder.Set(notifications, "notificationPrefab", item);

        // Wiring runs last, once every referenced object exists; the lights manager and the racer
        // end up holding references to each other.
        racer.racerId = 1;
        racer.lightManager = lights;
        SceneBuilder.Set(racer, "notificiationsManager", notifications);
        racer.messagePanel = messagePanel;
        racer.messageText = messageText;
        racer.body = carGo;
        racer.JetPS = jet;
        racer.audioManager = audio;
        SceneBuilder.Set(racer, "UI", uiGo);
        SceneBuilder.Set(lights, "racer", racer);
        // The race manager shares the racer's message panel, message text and lights manager.
        race.cinematicCamera = cinematic;
        race.messagePanel = messagePanel;
        race.messageText = messageText;
        race.lightManager = lights;
        race.racer = racer;
    }

    /// <summary>
    /// Builds a root-level UI object with an Image of the given size and passes it to MarkAsset;
    /// used for the chart's dot and line prefabs.
    /// </summary>
    static GameObject ChartPrefab(string name, Vector2 size)
    {
        GameObject go = SceneBuilder.Ui(name, null, typeof(Image));
        SceneBuilder.Rect(go).sizeDelta = size;
        PlayerLoop.MarkAsset(go);
        return go;
    }
}
