using System;
using System.IO;
using UnityEngine;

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

    public static string Fresh()
    {
        var dir = TempDir();
        Environment.SetEnvironmentVariable("DORMENO_PERSISTENT", dir);
        Engine.ResetAll();
        Engine.DataPath = DataPath;
        return dir;
    }
}
