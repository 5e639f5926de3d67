using System.Collections.Generic;
using DRARITEC.Config;
using DRARITEC.DormeNo;
using DRARITEC.DormeNo.Data;
using DRARITEC.Patrol.TimeManagement;
using DRARITEC.TimeManagement;
using DRARITEC.Unity;
using DRARITEC.Unity.PrefabUtils;
using UnityDI;
using UnityEngine;
using Xunit;

// J26: the library calls, through the first commit's code.
public class LibraryTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so this clears the shared engine world each time;
    /// the assembly-wide attribute keeps tests from running side by side on that one world.
    /// </summary>
    public LibraryTests() { Engine.ResetAll(); }

    [Fact]
    public void TimeToStringShowsDaysOnlyWhenNonzero()
    {
        // 90061 = 86400 (a day) + 3600 + 60 + 1, giving four fields "01:01:01:01"; 59 seconds has
        // no day, so only hours, minutes and seconds are shown.
        Assert.Equal("01:01:01:01", TimeToStringConverter.SecondsToString(90061));
        Assert.Equal("00:00:59", TimeToStringConverter.SecondsToString(59));
    }

    [Fact]
    public void VectorUtilsMapsClampsAndComparesDirections()
    {
        // 1.5 is halfway through the range 1..2, so it maps halfway from zero to (10,0,0), giving
        // x = 5; with LinearClamp, 7 lies past the range end and is held at (10,0,0).
        Assert.Equal(new Vector3(5, 0, 0), VectorUtils.Linear(1.5f, 1, 2, Vector3.zero, new Vector3(10, 0, 0)));
        Assert.Equal(new Vector3(10, 0, 0), VectorUtils.LinearClamp(7, 1, 2, Vector3.zero, new Vector3(10, 0, 0)));
        // A right triangle with legs 3 and 4 has area 3 * 4 / 2 = 6, compared to three decimal
        // places.
        Assert.Equal(6f, VectorUtils.TriangleArea(Vector2.zero, new Vector2(3, 0), new Vector2(0, 4)), 3);
        // Vectors of different length that point the same way count as equal here, while two zero
        // vectors do not.
        Assert.True(VectorUtils.Equals(new Vector3(1, 0, 0), new Vector3(5, 0, 0)));
        Assert.False(VectorUtils.Equals(Vector3.zero, Vector3.zero));
    }

    [Fact]
    public void JsonUtilsRoundTripsWithTypeNames()
    {
        // The JSON carries each object's type with its assembly name, which is what lets a
        // List<object> come back holding a LocationBounds rather than a bare JSON object.
        var json = JsonUtils.GetJsonString(new List<object> { new LocBounds.LocationBounds { SceneName = "LOC_Glade" } });
        Assert.Contains("Assembly-CSharp", json);
        var back = JsonUtils.GetObjectFromJson<List<object>>(json);
        Assert.Equal("LOC_Glade", ((LocBounds.LocationBounds)back[0]).SceneName);
    }

    [Fact]
    public void LocBoundsOverwritesByNameAndAddsNew()
    {
        // Writing "A" a second time replaces its entry instead of adding one, so two names leave
        // two entries and "A" keeps the later center, Vector3.one.
        var lb = ScriptableObject.CreateInstance<LocBounds>();
        lb.LocBoundsList = new List<LocBounds.LocationBounds>();
        lb.WriteLocationBounds("A", new Bounds(Vector3.zero, Vector3.one));
        lb.WriteLocationBounds("A", new Bounds(Vector3.one, Vector3.one));
        lb.WriteLocationBounds("B", new Bounds(Vector3.zero, Vector3.one));
        Assert.Equal(2, lb.LocBoundsList.Count);
        Assert.Equal(Vector3.one, lb.ReadLocBoundByName("A").Bounds.center);
    }

    [Fact]
    public void PrefabLocatorTakesFirstSubstringMatchAndScriptableObjectsLoadFromResources()
    {
        // GetPrefab walks PrefabPaths in order and loads the first path containing the given text:
        // "Other/Thing" has no "Enemy", "Enemies/BigEnemy" does. No matching path gives null, as
        // does loading an asset path nothing was registered under.
        var prefab = DormeNoPlayer.Build.Prefab("BigEnemy", null);
        Resources.Register("Enemies/BigEnemy", prefab);
        var locator = new GameObject("locator").AddComponent<ResourcesPrefabLocator>();
        locator.PrefabPaths.AddRange(new[] { "Other/Thing", "Enemies/BigEnemy" });
        Assert.Same(prefab, locator.GetPrefab("Enemy"));
        Assert.Null(locator.GetPrefab("Missing"));
        Assert.Null(ScriptableObjectUtils.LoadFromAsset<LocBounds>("Assets/Resources/X.asset"));
    }

    [Fact]
    public void ResourceReaderOpensTextAssetsAndOnlyTryOpenAcceptsMissingOnes()
    {
        // The reader looks files up under the engine's data path, so it is pointed at the test
        // data before any file is opened. OpenFile throws on a missing file; TryOpenFile returns
        // null instead.
        Engine.DataPath = TestWorld.DataPath;
        var reader = new ResourceReader();
        Assert.StartsWith("{\"VersionsData\"", reader.OpenFile("Localization/LocalizationVersion").ReadToEnd());
        Assert.Null(reader.TryOpenFile("Localization/Missing"));
        Assert.Throws<System.Exception>(() => reader.OpenFile("Localization/Missing"));
    }

    [Fact]
    public void RuntimeTimerFiresOnceAfterItsDelayOnTheUnbiasedClockAndCanBeMovedOrCancelled()
    {
        // The timer is a container singleton; the "Timers" object's TimerUpdater runs its updates
        // as the engine advances frames.
        var c = new Container();
        ContainerHolder.Container = c;
        c.RegisterInstance<ICurrentTimeProvider>(new CurrentTimeProvider());
        c.RegisterType<IRuntimeTimer, RuntimeTimer>(singleton: true);
        new GameObject("Timers", typeof(TimerUpdater));
        var timer = c.Resolve<IRuntimeTimer>();
        int fired = 0, cancelled = 0;
        System.Action fire = () => fired++, cancel = () => cancelled++;
        // A second Invoke with the same delegate moves its pending entry to 2 s rather than adding
        // another, so nothing fires at 1 s.
        timer.Invoke(fire, 1f);
        timer.Invoke(fire, 2f);
        timer.Invoke(cancel, 1f);
        // Cancelling before the due time removes the entry, so "cancel" never runs at all.
        timer.Cancel(cancel);
        Engine.Advance(1.9f);
        Assert.Equal(0, fired);
        Engine.Advance(0.2f);
        // By 7.1 s "fire" has still run only once: a due entry is dropped after it fires.
        Engine.Advance(5f);
        Assert.Equal(1, fired);
        Assert.Equal(0, cancelled);

        // Due in the same pass: the first callback moves one timer and cancels another.
        var pass = new RuntimeTimer { CurrentTimeProvider = new CurrentTimeProvider() };
        // All three are due in the pass at 1.1 s, and the first callback reschedules "fire" to 5 s
        // and cancels "cancel" within that pass; neither then runs, so "fired" stays at 1 from the
        // earlier part until the later pass.
        pass.Invoke(() => { pass.Invoke(fire, 5f); pass.Cancel(cancel); }, 1f);
        pass.Invoke(fire, 1f);
        pass.Invoke(cancel, 1f);
        Engine.Advance(1.1f);
        pass.Update();
        Assert.Equal(1, fired);
        Assert.Equal(0, cancelled);
        Engine.Advance(5f);
        pass.Update();
        Assert.Equal(2, fired);
    }

    [Fact]
    public void TimeProvidersGiveTheDeviceClockAndAnUnbiasedUtcClockMovedByTheEngine()
    {
        // LocalTimeProvider reads the device clock, while CurrentTimeProvider's UTC time follows
        // the engine clock, so advancing 3600 s moves it exactly one hour.
        Assert.True(System.Math.Abs((new LocalTimeProvider().GetLocalTime() - System.DateTime.Now).TotalSeconds) < 1);
        var clock = new CurrentTimeProvider();
        var start = clock.CurrentTimeUtc;
        Engine.Advance(3600f);
        Assert.Equal(3600, (clock.CurrentTimeUtc - start).TotalSeconds, 0);
    }
}
