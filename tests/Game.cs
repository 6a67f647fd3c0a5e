using System;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the example's host the way a player types commands, and fails a test whose run logged an
/// exception from a script.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected static void Start(string scene) => Host.Start(scene);

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Equal("", Host.Execute(command));
        }
    }

    protected static GameObject Find(string name) => GameObject.Find(name);

    protected static T Get<T>(string name) => Find(name).GetComponent<T>();

    protected static string Text(string name) => Get<TMP_Text>(name).text;

    protected static void WaitUntil(Func<bool> condition, float maxSeconds = 20f)
    {
        for (float waited = 0f; !condition(); waited += PlayerLoop.FrameTime)
        {
            Assert.True(waited < maxSeconds, "timed out");
            PlayerLoop.RunFrame();
        }
    }

    /// <summary>From the menu (intro skipped by waiting it out) to the race settings, then Start race and its fade.</summary>
    protected static void StartRaceFromMenu(params string[] raceSettings)
    {
        Start("Starting Screen");
        Do("wait 0.6", "click StartButton", "wait 0.3", "click CarCreatorNext", "wait 0.3");
        Do(raceSettings);
        Do("click StartRaceButton");
        WaitUntil(() => Find("Car") != null);
    }

    /// <summary>Skips to the green light and launches; returns once the key press is handled.</summary>
    protected static void LaunchAfterGreen()
    {
        WaitUntil(() => Find("MessageText") != null && Text("MessageText").StartsWith("Press"));
        Do("key");
        WaitUntil(() => Find("GreenLight") != null);
        Do("key");
    }

    public void Dispose()
    {
        Assert.Empty(PlayerLoop.Exceptions);
    }
}
