/*
 * Checks the boot flow of the _Preload scene through the player. A granted permission loads _Start
 * at once. A refused one goes through three alerts before _Start loads. Only a deny-always answer
 * stores a flag that stops later requests.
 */
using System.Linq;
using DormeNoPlayer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// J1: _Preload asks for the storage permission, then loads _Start.
public class PreloadTests : System.IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so clearing the
    /// variable here keeps a denied run from carrying into the next test.
    /// </summary>
    public void Dispose() => System.Environment.SetEnvironmentVariable("DORMENO_PERMISSION", null);

    /// <summary>
    /// True when any scene loaded at the moment is named _Start, whatever other scenes are loaded
    /// with it.
    /// </summary>
    static bool StartLoaded => Enumerable.Range(0, SceneManager.sceneCount).Any(i => SceneManager.GetSceneAt(i).name == "_Start");

    static void Boot(bool granted)
    {
        TestWorld.Fresh();
        System.Environment.SetEnvironmentVariable("DORMENO_PERMISSION", granted ? null : "denied");
        Player.Start(TestWorld.DataPath);
        Engine.Frames(2);
    }

    [Fact]
    public void GrantedLoadsStartAtOnce()
    {
        Boot(true);
        Assert.True(StartLoaded);
        Assert.Null(AndroidDevice.Alert);
    }

    [Fact]
    public void DeniedShowsTheThreeMessagesThenLoadsStart()
    {
        Boot(false);
        Assert.Contains("You are going to get a permission request", AndroidDevice.Alert[1]);
        Player.Run("alert-ok");
        Player.Run("permission deny");
        Assert.Contains("cannot store data", AndroidDevice.Alert[1]);
        Player.Run("alert-ok");
        Player.Run("permission deny");
        Assert.Contains("application settings", AndroidDevice.Alert[1]);
        Assert.False(StartLoaded);
        Player.Run("alert-ok");
        Engine.Frames(2);
        Assert.True(StartLoaded);
        // Two plain denials in a row still do not store the never-ask flag.
        Assert.NotEqual(1, PlayerPrefs.GetInt("NEVER_ASK_PERMISSIONS", 0));
    }

    [Fact]
    public void DeniedAlwaysSetsTheNeverAskFlagAndIsNotAskedAgain()
    {
        Boot(false);
        Player.Run("alert-ok");
        Player.Run("permission deny-always");
        Assert.Contains("application settings", AndroidDevice.Alert[1]);
        Player.Run("alert-ok");
        Engine.Frames(2);
        Assert.True(StartLoaded);
        Assert.Equal(1, PlayerPrefs.GetInt("NEVER_ASK_PERMISSIONS"));
        // Player.Start without TestWorld.Fresh keeps the same persistent folder, so the stored
        // flag is read again. The variable still says denied, yet no alert appears.
        Player.Start(TestWorld.DataPath);
        Engine.Frames(2);
        Assert.Null(AndroidDevice.Alert);
        Assert.True(StartLoaded);
    }
}
