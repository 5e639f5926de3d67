using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// A fresh world for a test: a new persistent folder (kept for the Engine resets that follow) and the game's data path.
public static class TestWorld
{
    public static readonly string Repo = FindRepo();
    public static readonly string DataPath = Path.Combine(Repo, "src");

    static string FindRepo()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) d = d.Parent;
        return d.FullName;
    }

    public static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "dormeno-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // A new persistent folder holding the given PlayerPrefs, used by the next Engine reset.
    public static string Fresh(Dictionary<string, object> prefs = null)
    {
        var dir = TempDir();
        if (prefs != null) File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"), JsonConvert.SerializeObject(prefs));
        Environment.SetEnvironmentVariable("DORMENO_PERSISTENT", dir);
        Engine.ResetAll();
        Engine.DataPath = DataPath;
        return dir;
    }

    public static void Until(Func<bool> done, float seconds = 60f)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f) Engine.Advance(0.1f);
        Assert.True(done());
    }
}
