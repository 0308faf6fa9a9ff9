/*
 * Gives each test a fresh game: Debug output goes to a buffer, static engine state is reset, a
 * temporary prefs file fixes the help step, and the scene is built on the in-process server's
 * address. Tests then drive it through Run, Click and path lookups that fail the test when no
 * object sits at the path.
 */
using System;
using System.IO;
using GameServerStub;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the example's scene against the server stand-in in this process; the test steps the
/// frames, and the server's clock follows the engine's.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly GameServer server = new GameServer();
    protected readonly StringWriter log = new StringWriter();
    protected Scene scene;
    private readonly string _prefsPath = Path.GetTempFileName();

    protected GameTest(int helpStep = 10)
    {
        Debug.Out = log;
        Engine.Reset();
        File.WriteAllText(_prefsPath, "{\"HelpStepNum\":" + helpStep + "}");
        PlayerPrefs.FilePath = _prefsPath;
        DateTimeOffset start = DateTimeOffset.Now;
        // Server time is the start moment plus engine time, so it advances only as Run steps
        // frames.
        server.Clock = () => start.AddSeconds(Time.time);
        scene = Scene.Build(server.Start());
        Run(0.1f);
    }

    public void Dispose()
    {
        // Static flag, cleared so a failed ad in one test cannot carry into the next.
        AdSdk.RewardedVideo.FailNext = false;
        Engine.Reset();
        server.Stop();
        File.Delete(_prefsPath);
    }

    /// <summary>
    /// Runs frames of 0.05 s for the given seconds.
    /// </summary>
    protected void Run(float seconds)
    {
        // The 1 ms slack keeps float sums that land a hair below seconds from adding an extra
        // frame; Run(0.1f) steps twice.
        for (float t = 0f; t < seconds - 0.001f; t += 0.05f)
        {
            Engine.Step(0.05f);
        }
    }

    protected void Click(string path)
    {
        Assert.Equal("clicked " + path, scene.Click(path));
    }

    protected GameObject Find(string path)
    {
        GameObject go = scene.Find(path);
        Assert.True(go != null, "no object at " + path);
        return go;
    }

    protected string Text(string path) => Find(path).GetComponent<Text>().text;

    protected string Sprite(string path) => Find(path).GetComponent<Image>().sprite.name;

    protected bool Shown(string path) => Find(path).activeInHierarchy;

    protected string Toast => Shown("GameCtrl/toastUI") ? Text("GameCtrl/toastUI/toastMsgText") : null;
}
