/*
 * Plays whole races through the host and checks what the race scene does: the fade-in, the camera
 * flight past the waypoints, the start lights, false starts and launches, the run to the finish,
 * notifications, the scoreboard, results texts in English and Greek, the velocity chart and the
 * Continue, Reset and Exit buttons. Each test reaches the race through StartRaceFromMenu,
 * StartPerfectRace or StartFromCreator, which choose menu settings before StartRaceButton is
 * clicked. Time then advances in simulated frames, so timings are checked with one Frame of slack.
 * State is read from scene objects found by name and from public fields of RacerScript,
 * CustomBody, RaceManager, RaceSettingsManager and ChartManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameScreenTests : GameTest
{
    /// <summary>
    /// One simulated frame: WaitUntil checks its condition once per frame, so an event can be seen
    /// up to this much late, which is why time checks allow plus or minus Frame.
    /// </summary>
    const float Frame = PlayerLoop.FrameTime;
    /// <summary>
    /// Each tab click is followed by 0.6 s so that the tab's list has finished fading in; a click
    /// on an item during the fade is not taken, as CategoryTabsHoverSelectAndFadeTheirLists shows.
    /// </summary>
    static readonly string[] SlowCar = { "click Body5Item", "click FrontWingTab", "wait 0.6", "click FrontWing5Item", "click RearWingTab", "wait 0.6", "click RearWing3Item" };

    /// <summary>
    /// Looked up on every access, so each use finds the RacerScript present at that moment rather
    /// than one kept from an earlier race.
    /// </summary>
    static RacerScript Racer => UnityEngine.Object.FindObjectOfType<RacerScript>();

    static bool Active(string name) => Find(name) != null;

    /// <summary>
    /// True once the message panel is active and showing text, which at the start of a race is the
    /// "Press any button" prompt.
    /// </summary>
    static bool Prompt => Active("MessagePanel") && Text("MessageText") != "";

    /// <summary>
    /// Rebuilt on every read in sibling order, so a list taken earlier keeps pointing at the
    /// objects that were there then.
    /// </summary>
    static List<RectTransform> Notes => Find("Notifications").transform.Cast<RectTransform>().ToList();

    static List<RectTransform> Dots => Find("ChartDots").transform.Cast<RectTransform>().ToList();

    /// <summary>
    /// The two fixed settings are appended after the caller's, so they always win over any setting
    /// the caller gives for the same controls.
    /// </summary>
    static void StartPerfectRace(params string[] settings)
    {
        StartRaceFromMenu(settings.Append("set PerfectRunToggle true").Append("set CinematicToggle false").ToArray());
    }

    /// <summary>
    /// Unlike StartRaceFromMenu, this runs the creator commands while the car creator is open,
    /// before CarCreatorNext, and it always switches the cinematic off.
    /// </summary>
    static void StartFromCreator(string[] creator, params string[] settings)
    {
        Start("Starting Screen");
        Do("wait 0.6", "click StartButton", "wait 0.3");
        Do(creator);
        Do("click CarCreatorNext", "wait 0.3");
        Do(settings);
        Do("set CinematicToggle false", "click StartRaceButton");
        WaitUntil(() => Active("Car"));
    }

    /// <summary>
    /// Waits for the results panel and then lets 0.05 s more run before the caller reads it.
    /// </summary>
    static void Results()
    {
        WaitUntil(() => Active("Results"));
        Do("wait 0.05");
    }

    /// <summary>
    /// The first key dismisses the prompt and starts the lights; the second is pressed in the frame
    /// the named light is first seen, so StartLight1 gives a false start and GreenLight gives a
    /// launch.
    /// </summary>
    static void KeyWhenOn(string light)
    {
        WaitUntil(() => Prompt);
        Do("key");
        WaitUntil(() => Active(light));
        Do("key");
    }

    /// <summary>
    /// Parses the second line of a scoreboard text without its trailing "s", so "Race Time\n1.220s"
    /// gives 1.22; the invariant culture makes the dot parse on any machine locale.
    /// </summary>
    static float Seconds(string text) => float.Parse(text.Split('\n')[1].TrimEnd('s'), CultureInfo.InvariantCulture);

    [Fact]
    public void FadeInClearsTheBlackScreenOverOneAndAHalfSeconds()
    {
        StartRaceFromMenu("set CinematicToggle false");
        Image black = Get<Image>("BlackScreen");
        // Alpha goes 1 at the start, about 0.5 after 0.75 s, 0.01 to 0.05 at 1.45 s and exactly 0
        // by 1.55 s, which fits a steady fade over 1.5 s.
        Assert.Equal(1f, black.color.a);
        Do("wait 0.75");
        Assert.InRange(black.color.a, 0.49f, 0.51f);
        Do("wait 0.7");
        Assert.InRange(black.color.a, 0.01f, 0.05f);
        Do("wait 0.1");
        Assert.Equal(0f, black.color.a);
    }

    [Fact]
    public void CarIsBuiltFromTheSavedPartsAndColour()
    {
        StartFromCreator(new[] { "click Body4Item", "click FrontWingTab", "wait 0.6", "click FrontWing3Item", "click WheelsTab", "wait 0.6", "click Wheels2Item", "click ColorTab", "wait 0.6", "click BlueSlot" });
        // Reads the private bodyPrefabs list; index 3 is the prefab chosen by Body4Item, whose
        // saved index is 3.
        List<GameObject> bodies = (List<GameObject>)typeof(CarLoader).GetField("bodyPrefabs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Get<CarLoader>("Car"));
        // Puts a stray FrontWing2 under the prefab's FWing, so the single-child checks below fail
        // if the built car keeps children that the prefab already had.
        new GameObject("FrontWing2").transform.SetParent(bodies[3].transform.Find("FWing"), false);
        Do("wait 0.1");
        Transform body = Assert.Single(Find("Car").transform.Find("Stand").Cast<Transform>());
        Assert.Equal("Body4", body.name);
        Transform wing = Assert.Single(body.Find("FWing").Cast<Transform>());
        Assert.True(wing.name == "FrontWing3" && wing.Find("Transform").position == body.Find("FWing").position);
        foreach (string wheel in new[] { "FR", "FL", "RR", "RL" })
        {
            Assert.Equal("Wheels2" + wheel, Assert.Single(body.Find(wheel + "Wheel").Cast<Transform>()).name);
        }
        Assert.Equal("Blue", body.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial.name);
        RaceSettingsManager saved = RaceSettingsManager.instance;
        // Saved indexes are zero-based: Body4 gives 3, FrontWing3 gives 2, Wheels2 gives 1, and
        // the untouched rear wing stays 0.
        Assert.Equal((3, 2, 0, 1, "Blue"), (saved.savedBodyIndex, saved.savedFrontWingIndex, saved.savedRearWingIndex, saved.savedWheelSetIndex, saved.bodyMaterial.name));
    }

    [Fact]
    public void CinematicEndsAtTheLastWaypointBeforeThePromptAndAKeyShowsGetReady()
    {
        StartRaceFromMenu();
        float start = Time.time;
        Transform camera = Find("Camera").transform;
        Do("wait 1.5");
        Assert.False(Active("MessagePanel"));
        // Halfway through the flight no message panel is shown and the camera is within 300 units
        // of Waypoint2.
        Assert.InRange((camera.position - Find("Waypoint2").transform.position).magnitude, 0f, 300f);
        WaitUntil(() => Prompt);
        // The prompt appears 3 s after the race starts, with up to five frames of slack, and the
        // camera then sits exactly on Waypoint3.
        Assert.InRange(Time.time - start, 3f, 3f + 5 * Frame);
        Assert.True(camera.position == Find("Waypoint3").transform.position);
        Assert.Equal("Press any button to continue...", Text("MessageText"));
        Do("key");
        Assert.Equal("Get ready!", Text("MessageText"));
        // "Get ready!" is still shown 1.4 s after the key and gone by 1.55 s.
        Do("wait 1.4");
        Assert.True(Active("MessagePanel"));
        Do("wait 0.15");
        Assert.False(Active("MessagePanel"));

        // With the cinematic off the prompt must appear within three frames, with the camera
        // already at Waypoint3.
        StartRaceFromMenu("set CinematicToggle false");
        WaitUntil(() => Prompt, 3 * Frame);
        Assert.Equal("Press any button to continue...", Text("MessageText"));
        Assert.True(Find("Camera").transform.position == Find("Waypoint3").transform.position);
    }

    [Fact]
    public void StartLightsComeOnOnePerSecondThenGoOutForGreen()
    {
        StartRaceFromMenu("set CinematicToggle false");
        WaitUntil(() => Prompt);
        Do("key");
        float key = Time.time;
        string[] lights = { "StartLight1", "StartLight2", "StartLight3", "GreenLight" };
        float[] on = new float[4];
        // For each light i: while it is being waited for, greenLightActive is still false; when
        // StartLight i comes on, lights 1 to i are lit, and when GreenLight comes on (i = 3), all
        // three start lights are off.
        for (int i = 0; i < 4; i++)
        {
            Assert.False(Racer.greenLightActive);
            WaitUntil(() => Active(lights[i]));
            on[i] = Time.time;
            for (int j = 0; j < 3; j++)
            {
                Assert.Equal(i < 3 && j <= i, Active(lights[j]));
            }
        }
        // The first light comes 2.5 s after the key, the next two follow 1 s apart, and green
        // follows the third after 0.5 to 2 s, so that last gap is allowed to vary.
        Assert.InRange(on[0] - key, 2.5f - Frame, 2.5f + Frame);
        Assert.InRange(on[1] - on[0], 1f - Frame, 1f + Frame);
        Assert.InRange(on[2] - on[1], 1f - Frame, 1f + Frame);
        Assert.InRange(on[3] - on[2], 0.5f - Frame, 2f + Frame);
        Assert.True(Racer.greenLightActive);
    }

    [Fact]
    public void KeyBeforeGreenIsAFalseStartAndAfterGreenALaunch()
    {
        StartRaceFromMenu("set CinematicToggle false");
        // A key as StartLight1 comes on is a false start; the key after green then must not move
        // the car, start the jet or play a sound.
        KeyWhenOn("StartLight1");
        Do("wait 0.05");
        Assert.True(RaceManager.instance.falseStart);
        Assert.Equal("You have performed a false start", Text("NotificationText"));
        WaitUntil(() => Active("GreenLight"));
        Do("key", "wait 0.5");
        Assert.Equal(0f, Find("Car").transform.position.z);
        Assert.False(Get<ParticleSystem>("Jet").isPlaying);
        Assert.Empty(Get<AudioSource>("RaceSFXSource").played);

        // A second race in the same test: a launch 0.25 s after green must record a reaction time
        // within a frame of the real delay and play exactly one of the three launch clips.
        StartPerfectRace();
        WaitUntil(() => Prompt);
        Do("key");
        WaitUntil(() => Active("GreenLight"));
        float green = Time.time;
        Do("wait 0.25", "key");
        Assert.InRange(Racer.reactionTime, Time.time - green - Frame, Time.time - green + Frame);
        Assert.False(RaceManager.instance.falseStart);
        Assert.Contains(Assert.Single(Get<AudioSource>("RaceSFXSource").played).name, new[] { "Launch1", "Launch2", "Launch3" });
        Assert.True(Get<ParticleSystem>("Jet").isPlaying);
        float z = Find("Car").transform.position.z;
        Do("wait 0.2");
        Vector3 car = Find("Car").transform.position;
        // In 0.2 s the car has gone more than 100 along z while staying exactly on x = 0 and y =
        // 0.
        Assert.True(car.z > z + 100f && car.x == 0f && car.y == 0f);
    }

    [Fact]
    public void CarCrossesTwentyMetresOnTheTrackAndChartsASampleEveryFifthOfASecond()
    {
        StartPerfectRace();
        LaunchAfterGreen();
        CustomBody body = Racer.rb;
        Transform car = body.transform;
        float launch = Time.time, maxY = 0f;
        // The condition also records the largest height reached in each frame, for up to 5 s,
        // until raceRunning turns false.
        WaitUntil(() =>
        {
            maxY = Math.Max(maxY, Math.Abs(car.position.y));
            return !body.raceRunning;
        }, 5f);
        Assert.InRange(Time.time - launch, 0.5f, 3f);
        Assert.InRange(car.position.z, 19925f, 20500f); // the 150-long car box meets the end box at 19925
        Assert.True(maxY < 1f);
        List<float> values = ChartManager.instance.GetValues();
        // One sample every 0.2 s: a race time of 1.22 s gives 6.1, so 5.1 to 7.1 samples, that is
        // 6 or 7, are accepted.
        Assert.InRange(values.Count, body.raceTime / 0.2f - 1f, body.raceTime / 0.2f + 1f);
        Assert.All(values, v => Assert.InRange(v, 0.01f, body.peakVelocity));
        Assert.True(body.peakVelocity >= body.averageVelocity && body.averageVelocity > 0f);
    }

    [Fact]
    public void FinishLightsLaneOneAndShowsResultsThreeSecondsLater()
    {
        StartPerfectRace();
        LaunchAfterGreen();
        Assert.False(Active("EndLightLane1"));
        WaitUntil(() => Active("EndLightLane1"), 5f);
        float finish = Time.time;
        Assert.True(Racer.raceFinished);
        Do("wait 2.9");
        // Results must not be shown at 2.9 s and must be shown at 3 s after the finish, within a
        // frame; lane two stays dark.
        Assert.False(Active("Results"));
        WaitUntil(() => Active("Results"));
        Assert.InRange(Time.time - finish, 3f - Frame, 3f + Frame);
        Assert.False(Active("EndLightLane2"));
    }

    [Fact]
    public void NotificationsStackSlideInFadeAndCloseTheGap()
    {
        StartFromCreator(SlowCar, "set TemperatureDropdown 0", "set PerfectRunToggle true");
        LaunchAfterGreen();
        // Just after the launch the single note is still off to the right (x above 200) at the
        // bottom slot y = 20; after 0.4 s it rests at (-20, 20).
        Do("wait 0.02");
        RectTransform reaction = Assert.Single(Notes);
        Assert.True(reaction.anchoredPosition.x > 200f && reaction.anchoredPosition.y == 20f);
        Do("wait 0.4");
        Assert.True(reaction.anchoredPosition == new Vector2(-20f, 20f));
        WaitUntil(() => Notes.Count == 3, 5f);
        Do("wait 0.4");
        // Three notes stack upward 60 apart, at 20, 80 and 140, all at x = -20.
        Assert.Equal(new[] { 20f, 80f, 140f }, Notes.Select(n => n.anchoredPosition.y));
        Assert.All(Notes, n => Assert.Equal(-20f, n.anchoredPosition.x));
        CanvasGroup fade = reaction.GetComponent<CanvasGroup>();
        // Once the first note starts fading, 0.5 s later it is dimmer and has moved up; it is then
        // destroyed, which Unity's bool conversion of a destroyed object reports as false.
        WaitUntil(() => fade.alpha < 1f);
        float alpha = fade.alpha;
        Do("wait 0.5");
        Assert.True(fade.alpha < alpha && reaction.anchoredPosition.y > 20f);
        // Taken before the first note goes, so the gap check reads the same two notes after they
        // have moved down.
        List<RectTransform> others = Notes.Skip(1).ToList();
        WaitUntil(() => Notes.Count == 2);
        Assert.False(reaction);
        Do("wait 0.1");
        Assert.True(others[0].anchoredPosition.y < 40f && others[1].anchoredPosition.y < 100f);
    }

    [Fact]
    public void ScoreboardShowsTheRacersTimesWithThreeDecimals()
    {
        StartPerfectRace();
        Do("wait 0.05");
        Assert.Equal("Reaction Time", Text("ReactionTime1"));
        LaunchAfterGreen();
        RacerScript racer = Racer;
        WaitUntil(() => racer.raceFinished, 5f);
        Do("wait 0.05");
        // Every time is shown as "<Name> Time", a newline, and seconds with exactly three
        // decimals; the total must equal reaction plus race time to three places.
        Assert.All(new[] { "Reaction", "Race", "Total" }, name => Assert.Matches($@"^{name} Time\n\d+\.\d{{3}}s$", Text(name + "Time1")));
        Assert.Equal(racer.reactionTime, Seconds(Text("ReactionTime1")), 3);
        Assert.Equal(racer.raceTime, Seconds(Text("RaceTime1")), 3);
        Assert.Equal(racer.reactionTime + racer.raceTime, Seconds(Text("TotalTime1")), 3);
        Assert.Equal(Text("ReactionTime1"), Text("ReactionTime2"));
    }

    [Fact]
    public void ResultsTextsInEnglishInGreekAndAfterAFalseStart()
    {
        StartPerfectRace();
        LaunchAfterGreen();
        Results();
        CustomBody body = Racer.rb;
        Assert.Equal("RACE FINISHED", Text("RaceFinishedText"));
        Assert.Equal($"Peak Velocity: <color=#8B0000>{body.peakVelocity:F2}m/s</color>", Text("PeakVelocityText"));
        Assert.Equal($"Average Velocity: <color=#8B0000>{body.averageVelocity:F2}m/s</color>", Text("AverageVelocityText"));
        Assert.Equal($"Race Time: <color=#8B0000>{body.raceTime:F3}s</color>", Text("RaceTimeText"));
        Assert.False(Active("FalseStartBanner"));

        Start("Starting Screen");
        Do("wait 0.6", "click SettingsButton", "wait 0.3", "set LanguageToggle true", "click SettingsBack", "wait 0.3", "click StartButton", "wait 0.3", "click CarCreatorNext", "wait 0.3", "set PerfectRunToggle true", "set CinematicToggle false", "click StartRaceButton");
        WaitUntil(() => Prompt);
        Assert.Equal("Πατήστε οποιοδήποτε κουμπί για να ξεκινήσετε...", Text("MessageText"));
        Do("key");
        Assert.Equal("Ετοιμαστείτε!", Text("MessageText"));
        WaitUntil(() => Active("GreenLight"));
        Do("key");
        WaitUntil(() => Notes.Count == 3, 5f);
        // Split(" <") keeps each note's label before its colour tag, so this checks the Greek
        // labels alone.
        Assert.Equal(new[] { "Αντίδραση:", "Χρόνος αγώνα:", "Συνολικός χρόνος:" }, Notes.Select(n => n.GetComponentInChildren<TMP_Text>().text.Split(" <")[0]));
        Results();
        Assert.Equal("ΤΕΛΟΣ ΑΓΩΝΑ", Text("RaceFinishedText"));
        Assert.StartsWith("Μέγιστη Ταχύτητα: <color=#8B0000>" + Racer.rb.peakVelocity.ToString("F2"), Text("PeakVelocityText"));

        StartPerfectRace();
        KeyWhenOn("StartLight1");
        Results();
        // After a false start all three values read "0" with no decimals, unlike the F2 and F3
        // formats of a finished run, and the false-start banner is shown.
        Assert.Equal("Peak Velocity: <color=#8B0000>0m/s</color>", Text("PeakVelocityText"));
        Assert.Equal("Average Velocity: <color=#8B0000>0m/s</color>", Text("AverageVelocityText"));
        Assert.Equal("Race Time: <color=#8B0000>0s</color>", Text("RaceTimeText"));
        Assert.Equal("<color=#8B0000>FALSE</color> START!", Text("FalseStartBanner"));
    }

    [Fact]
    public void VelocityChartPlotsOneDotPerValueWithTheLastAtItsFraction()
    {
        StartPerfectRace();
        LaunchAfterGreen();
        Results();
        List<float> values = ChartManager.instance.GetValues();
        List<RectTransform> dots = Dots;
        Assert.Equal(values.Count, dots.Count);
        // Dots and lines alternate, so n dots are joined by n - 1 lines.
        Assert.Equal(values.Count - 1, Find("ChartLines").transform.childCount);
        Assert.All(dots, d => Assert.Equal("ChartDot(Clone)", d.name));
        for (int i = 0; i < dots.Count - 1; i++)
        {
            // Every dot but the last sits 47 apart on x with y = value × 9.
            Assert.Equal(47f * i, dots[i].anchoredPosition.x, 3);
            Assert.Equal(values[i] * 9f, dots[i].anchoredPosition.y, 3);
        }
        // The last dot sits part of a spacing on: with timeOfLastValue 0.1, fraction is 0.5, and
        // with 8 dots its x is 47 × (6 + 0.5) = 305.5.
        float fraction = ChartManager.instance.timeOfLastValue / 0.2f;
        Assert.Equal(47f * (dots.Count - 2 + fraction), dots[^1].anchoredPosition.x, 3);
    }

    [Fact]
    public void ChartDrawsAFinishOnASampleAFullSpacingAfterTheDotBefore()
    {
        StartFromCreator(new[] { "click Body2Item" }, "set TemperatureDropdown 0", "set PerfectRunToggle true");
        LaunchAfterGreen();
        Results();
        // Pins this car's race time to 1.220 s so the case stays the same; by the formula of the
        // test above, a last gap of exactly 47 means a fraction of 1, that is a timeOfLastValue of
        // 0.2.
        Assert.Equal("1.220", Racer.rb.raceTime.ToString("F3"));
        List<RectTransform> dots = Dots;
        Assert.Equal(47f, dots[^1].anchoredPosition.x - dots[^2].anchoredPosition.x, 3);
    }

    [Fact]
    public void CartridgeStaysAboveAbsoluteZeroInAPerfectRunAtFifteenDegrees()
    {
        StartPerfectRace("set TemperatureDropdown 0");
        LaunchAfterGreen();
        CustomBody body = Racer.rb;
        // Tracks the lowest T in any frame of the run; -273.15 is absolute zero in degrees
        // Celsius.
        float coldest = body.T;
        WaitUntil(() =>
        {
            coldest = Math.Min(coldest, body.T);
            return !body.raceRunning;
        }, 5f);
        Assert.True(coldest > -273.15f, $"T fell to {coldest}");
    }

    [Fact]
    public void ResultsShowForACarWhoseLiftExceedsItsWeight()
    {
        string[] liftingCar = { "click Body2Item", "click FrontWingTab", "wait 0.6", "click FrontWing5Item", "click RearWingTab", "wait 0.6", "click RearWing2Item" };
        StartFromCreator(liftingCar, "set TemperatureDropdown 10", "set PerfectRunToggle true");
        LaunchAfterGreen();
        Results();
        // Only checks that a race with this car still reaches results with a formatted race time.
        Assert.Equal($"Race Time: <color=#8B0000>{Racer.rb.raceTime:F3}s</color>", Text("RaceTimeText"));
        Assert.StartsWith("Peak Velocity: <color=#8B0000>", Text("PeakVelocityText"));
        Assert.StartsWith("Average Velocity: <color=#8B0000>", Text("AverageVelocityText"));
    }

    [Fact]
    public void ContinueResetAndExitFollowTheRunsLeft()
    {
        StartPerfectRace("set RunsDropdown 1");
        KeyWhenOn("StartLight1");
        Results();
        // With a run left after a false start only Continue is offered; Continue clears the false
        // start.
        Assert.True(Active("ContinueButton") && !Active("ResetButton"));
        Do("click ContinueButton");
        WaitUntil(() => Prompt);
        Assert.False(RaceManager.instance.falseStart);
        KeyWhenOn("GreenLight");
        Results();
        Assert.True(Racer.raceFinished && !Active("FalseStartBanner"));
        // After the last run Reset replaces Continue, and Reset sets the count back to one run to
        // do with none done.
        Assert.True(Active("ResetButton") && !Active("ContinueButton"));
        Do("click ResetButton");
        WaitUntil(() => Prompt);
        Assert.Equal((1, 0), (RaceSettingsManager.instance.amountOfRuns, RaceSettingsManager.instance.raceCount));
        KeyWhenOn("StartLight1");
        Results();
        Assert.True(Active("ContinueButton"));
        Do("click ExitButton");
        // Exit returns at once to the start screen without the intro or the car, then fades in as
        // the race does, about half at 0.75 s and clear by 1.55 s.
        Assert.True(Active("StartScreen") && !Active("AnimationScreen") && !Active("Car"));
        Image black = Get<Image>("BlackScreen");
        Do("wait 0.75");
        Assert.InRange(black.color.a, 0.4f, 0.6f);
        Do("wait 0.8");
        Assert.Equal(0f, black.color.a);
        Do("click StartButton", "wait 0.3", "click CarCreatorNext", "wait 0.3", "click StartRaceButton");
        WaitUntil(() => Prompt);
        // Starting again from the menu does not carry over the false start of the exited race.
        Assert.False(RaceManager.instance.falseStart);
    }
}
