/*
 * Runs quest lines for one location at a time. It loads a list of step data from saved progress,
 * from the location's config, or as a random side quest, builds a logic object for each step, and
 * runs the steps one after another as a single concatenated observable. Progress and completion
 * are kept in PlayerPrefs under keys built from the location name. Init sets those names and
 * decides whether the new location starts now or after the running line ends. Saved JSON carries
 * type names, and these are checked against an allowed set before deserializing. When a line
 * finishes, its completion is recorded, its saved progress is cleared and QuestSequenceCompleted
 * is raised.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DRARITEC.Config;
using DRARITEC.UI;
using DRARITEC.Statistics;
using DRARITEC.TimeManagement;
using DRARITEC.Generic.Extensions;
using DRARITEC.DormeNo.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityUi.Localization;
using UniRx;
using UnityDI;
using UnityDI.SceneObjectBinding;
using Random = UnityEngine.Random;

namespace DRARITEC.DormeNo.Quest
{
public class QuestSystem : SceneObject
{
    /// <summary>
    /// Seconds that must pass since the last quest load before a random side quest may start; read
    /// through SecondsToRandomQuest.
    /// </summary>
    private const int _secondsToRandomQuest = 14400;

    /// <summary>
    /// Quest-line JSON strings for the current location from the remote config system: entry 0 is
    /// the main line and entries 1 onward are the pool that random quests are drawn from.
    /// </summary>
    private List<string> _currentLocationQuests;
    private string _currentLocationName;
    /// <summary>
    /// PlayerPrefs key for the running line's saved progress, the location name plus "Quests"; with
    /// "LastLoadTime" appended it also keys the last load time.
    /// </summary>
    private string _currentLocationQuestLine;
    /// <summary>
    /// PlayerPrefs key whose mere presence marks the location's main line as done, the progress key
    /// plus "Completed".
    /// </summary>
    private string _currentLocationMainQuestLineCompleted;

    /// <summary>
    /// Subscription to the running concatenated sequence; disposing it stops the current step and
    /// every step after it.
    /// </summary>
    private IDisposable _disposableQuestsSequence;

    public int SecondsToRandomQuest => _secondsToRandomQuest;


    [Dependency]
    public ICurrentTimeProvider TimeProvider { get; set; }
    [Dependency]
    public Container Container { get; set; }
    [Dependency]
    public RemoteConfigSystem RemoteConfigSystem { get; set; }
    [Dependency]
    public BaseUiController UiController { get; set; }

    public string CurrentLocationName
    {
        get
        {
            return this._currentLocationName;
        }
    }
    public string LoadedLocationQuests { get; private set; }

    /// <summary>
    /// Stops the running sequence, or only logs a warning when no sequence has been started yet.
    /// </summary>
    private void ClearCurrentSequence()
    {
        if (_disposableQuestsSequence == null)
        {
            Debug.LogWarning("No current quest to dispose!");
            return;
        }

        _disposableQuestsSequence.Dispose();
    }

    public void Init(string locationName)
    {
        this._currentLocationName = locationName;
        this.LoadedLocationQuests = locationName;
        var currLoadedQuests = this._questsData;
        if (currLoadedQuests == null)
        {
            // For a location named Park this gives the keys "ParkQuests" and
            // "ParkQuestsCompleted".
            _currentLocationQuestLine = this._currentLocationName + "Quests";
            _currentLocationMainQuestLineCompleted = _currentLocationQuestLine + "Completed";

            RunStepsForLocation();
        }
        else
        {
            // All returns true on an empty list, so an empty loaded line also switches to the new
            // location at once.
            if (currLoadedQuests.All(q => q.IsCompleted))
            {
                _currentLocationQuestLine = this._currentLocationName + "Quests";
                _currentLocationMainQuestLineCompleted = _currentLocationQuestLine + "Completed";

                CloseNpcWindow();
                ClearCurrentSequence();
                RunStepsForLocation();
            }
            else
            {
                // With no step completed yet there is no last completed step, and the new
                // location starts straight away.
                var lastCompletedStep = currLoadedQuests.LastOrDefault(q => q.IsCompleted);
                var uncompletedSteps = currLoadedQuests.Where(q => !q.IsCompleted).ToArray();
                // When the last completed step is a WaitForInterfaceIsLoaded, the previous
                // location's line is left to finish and the switch waits for its
                // QuestSequenceCompleted. The key names stay unchanged here, so that completion is
                // still recorded under the previous location's keys.
                if (lastCompletedStep is WaitForInterfaceIsLoaded)
                {
                    // Removing before adding keeps a single subscription when Init is called
                    // several times before the line ends.
                    QuestSequenceCompleted -= PreviousLocationQuestsCompleted;
                    QuestSequenceCompleted += PreviousLocationQuestsCompleted;
                }
                else
                {
                    _currentLocationQuestLine = this._currentLocationName + "Quests";
                    _currentLocationMainQuestLineCompleted = _currentLocationQuestLine + "Completed";
                    ClearCurrentSequence();
                    RunStepsForLocation();
                }
            }
        }

    }

    /// <summary>
    /// Runs once, after a deferred previous line has ended: switches the keys to the new location,
    /// unsubscribes itself and loads the new location's quests.
    /// </summary>
    private void PreviousLocationQuestsCompleted()
    {
        _currentLocationQuestLine = this._currentLocationName + "Quests";
        _currentLocationMainQuestLineCompleted = _currentLocationQuestLine + "Completed";
        QuestSequenceCompleted -= PreviousLocationQuestsCompleted;
        ClearCurrentSequence();
        RunStepsForLocation();
    }

    private void RunStepsForLocation()
    {
        LoadQuests();
    }

    private void CloseNpcWindow()
    {
        // Only a GameplayInterface has the NPC icon; any other open interface, or none, is left as
        // it is.
        GameplayInterface currWindow = UiController.OpenedInterface as GameplayInterface;
        if (currWindow != null)
            currWindow.HideNpcIcon();
    }

    /// <summary>
    /// Called when the last step completes or on a forced completion. Setting the completed key and
    /// deleting the progress key make the next LoadQuests skip both saved progress and entry 0 and
    /// go to the random-quest branch. The event is raised last, so handlers see the line already
    /// recorded.
    /// </summary>
    private void OnQuestSequenceCompleted()
    {
        PlayerPrefs.SetInt(this._currentLocationMainQuestLineCompleted, 1);
        PlayerPrefs.DeleteKey(this._currentLocationQuestLine);
        this._isLastSequenceCompleted = true;

        CloseNpcWindow();

        if (QuestSequenceCompleted != null)
            QuestSequenceCompleted();
    }

    public event Action QuestSequenceCompleted;

    /// <summary>
    /// Restarts the loaded step list from its first step; the step logics shown complete at once
    /// when their data is already marked completed, so a rerun moves on to the first unfinished
    /// step.
    /// </summary>
    public void Run()
    {
        ClearCurrentSequence();
        RunLoadedQuests();
    }

    private bool _isLastSequenceCompleted = true;
    private string _currentRandomQuest = string.Empty;

    /// <summary>
    /// Every embedded type name is checked first, because TypeNameHandling.All lets the JSON choose
    /// which types get created.
    /// </summary>
    private List<QuestStepData> LoadQuestsFromSerializedState(string serializedQuests)
    {
        EnsureKnownQuestTypes(serializedQuests);
        return JsonUtils.GetObjectFromJson<List<QuestStepData>>(serializedQuests, TypeNameHandling.All, new CamelCasePropertyNamesContractResolver());
    }

    /// <summary>
    /// Throws JsonSerializationException on the first "$type" value that is not a string, does not
    /// resolve through Type.GetType, or fails IsQuestDataType. Null or empty input, and JSON whose
    /// root is not a container, pass without a check.
    /// </summary>
    internal static void EnsureKnownQuestTypes(string serializedQuests)
    {
        if (string.IsNullOrEmpty(serializedQuests))
            return;

        var root = JToken.Parse(serializedQuests) as JContainer;
        if (root == null)
            return;

        // Descendants reaches nested objects, so types inside lists or step properties are checked
        // as well as top-level ones.
        foreach (var property in root.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
        {
            var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
            var type = typeName == null ? null : Type.GetType(typeName, false);
            if (type == null || !IsQuestDataType(type))
                throw new JsonSerializationException("Unexpected type in quest data: " + typeName);
        }
    }

    /// <summary>
    /// Allows primitives, enums, strings and Vector3, arrays of allowed types, System.Collections.Generic
    /// generics whose arguments are all allowed, and any type from the quest data assembly.
    /// </summary>
    private static bool IsQuestDataType(Type type)
    {
        if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            return true;
        if (type == typeof(Vector3))
            return true;
        if (type.IsArray)
            return IsQuestDataType(type.GetElementType());
        // For example List<QuestStepData> passes because both the list and its argument are
        // allowed, while a generic from any other namespace fails even with allowed arguments.
        if (type.IsGenericType)
            return type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(IsQuestDataType);
        return type.Assembly == typeof(QuestStepData).Assembly;
    }

    /// <summary>
    /// Logic objects resolved for the current run, cleared and refilled on each run.
    /// </summary>
    private List<IQuestStep> _steps = new List<IQuestStep>();

    private void RunLoadedQuests()
    {
        if (_questsData == null)
            return;

        // The first run of a line stores it under the progress key, so a restart before any
        // SaveStep still resumes this line instead of reading the config again; an existing save
        // is left as it is.
        if (!PlayerPrefs.HasKey(_currentLocationQuestLine))
        {
            SaveQuests(_currentLocationQuestLine);
        }

        List<IObservable<Unit>> steps = new List<IObservable<Unit>>();
        _steps.Clear();
        // Each data type maps to its logic type resolved from the container; Init hands the logic
        // its data, and RunStep returns an observable that, for the step logics shown, does
        // nothing until subscribed.
        foreach (var questStepData in _questsData)
        {
            IQuestStep step = null;
            if (questStepData is UiActionStep)
                step = Container.Resolve<UiActionStepLogic>();
            else if (questStepData is ClickInteractableStep)
                step = Container.Resolve<ClickInteractableStepLogic>();
            else if (questStepData is SaveStep)
                step = Container.Resolve<SaveStepLogic>();
            else if (questStepData is UiShowStep)
                step = Container.Resolve<UiShowStepLogic>();
            else if (questStepData is ChangeObjectTransformStep)
                step = Container.Resolve<ChangeObjectParentStepLogic>();
            else if (questStepData is WaitForMinigameToCompleteStep)
                step = Container.Resolve<WaitForMinigameToCompleteStepLogic>();
            else if (questStepData is WaitForSceneIsLoaded)
                step = Container.Resolve<WaitForSceneIsLoadedLogic>();
            else if (questStepData is OrderedClickInteractableStep)
                step = Container.Resolve<OrderedClickInteractableStepLogic>();
            else if (questStepData is ExitFromLocationStep)
                step = Container.Resolve<ExitFromLocationStepLogic>();
            else if (questStepData is WaitForInterfaceIsLoaded)
                step = Container.Resolve<WaitForInterfaceIsLoadedLogic>();
            else if (questStepData is CloseWindowStep)
                step = Container.Resolve<CloseWindowStepLogic>();
            else if (questStepData is WaitForBreafingIsHided)
                step = Container.Resolve<WaitForBreafingIsHidedLogic>();
            else if (questStepData is DragInteractableStep)
                step = Container.Resolve<DragInteractableStepLogic>();
            else if (questStepData is PressInteractableStep)
                step = Container.Resolve<PressInteractableStepLogic>();
            else if (questStepData is DroopInteractableStep)
                step = Container.Resolve<DropInteractableStepLogic>();
            else if (questStepData is EnableVisualObjectStep)
                step = Container.Resolve<EnableVisualObjectStepLogic>();
            else if (questStepData is RewardStep)
                step = Container.Resolve<RewardStepLogic>();
            else if (questStepData is WaitForTriggerExit)
                step = Container.Resolve<WaitForTriggerExitLogic>();
            else if (questStepData is WaitForTriggerEnter)
                step = Container.Resolve<WaitForTriggerEnterLogic>();
            else if (questStepData is WaitForSecondsStep)
                step = Container.Resolve<WaitForSecondsStepLogic>();
            else if (questStepData is WaitForCustomContentWindowClose)
                step = Container.Resolve<WaitForCustomContentWindowCloseLogic>();
            else if (questStepData is WaitForWindowClose)
                step = Container.Resolve<WaitForWindowCloseLogic>();
            else if (questStepData is SetMaterialStep)
                step = Container.Resolve<SetMaterialStepLogic>();
            else if (questStepData is DragWithProgressStep)
                step = Container.Resolve<DragWithProgressStepLogic>();
            else if (questStepData is SetAnimatorBoolStep)
                step = Container.Resolve<SetAnimatorBoolStepLogic>();
            else if (questStepData is WaitForQuestSystemInitialized)
                step = Container.Resolve<WaitForQuestSystemInitializedLogic>();
            else if (questStepData is ChangeActiveCharacterPositionStep)
                step = Container.Resolve<ChangeActiveCharacterPositionStepLogic>();
            else if (questStepData is MoveNavmeshObjectStep)
                step = Container.Resolve<MoveNavmeshObjectStepLogic>();
            else if (questStepData is StatisticStep)
                step = Container.Resolve<StatisticStepLogic>();
            else if (questStepData is EnableInteractableObjectTriggerStep)
                step = Container.Resolve<EnableInteractableObjectTriggerStepLogic>();
            else if (questStepData is ShowRatingStep)
                step = Container.Resolve<ShowRatingLogic>();
            else if (questStepData is EnterTriggerStep)
                step = Container.Resolve<EnterTriggerStepLogic>();
            step.Init(questStepData);
            _steps.Add(step);
            steps.Add(step.RunStep());
        }

 
       // Concat subscribes to each step only after the previous one completes, so steps run
       // strictly in list order and a step that never completes holds back the rest.
       _currentSequence = Observable.Concat(steps);
     
         // DoOnCompleted fires only after every step has completed, not on disposal; AddTo ties
         // the subscription to this game object's lifetime.
         _disposableQuestsSequence =  _currentSequence
            .DoOnCompleted(OnQuestSequenceCompleted).Subscribe().AddTo(gameObject);

        // Raised each time a line starts running, including restarts from Run and
        // ActivateRandomQuest.
        OnQuestSystemInitialized();
    }


    /// <summary>
    /// Stops the running steps and records the line as finished without marking its step data
    /// completed.
    /// </summary>
    public void ForceCompleteCurrentQuestLine()
    {
        ClearCurrentSequence();
        OnQuestSequenceCompleted();
    }

    public event Action QuestSystemInitialized;

    private void OnQuestSystemInitialized()
    {
        if (QuestSystemInitialized != null)
            QuestSystemInitialized();
    }

    /// <summary>
    /// This keeps picking until the quest differs from the previous one. With only one candidate,
    /// index 1, that one is taken again.
    /// </summary>
    private string GetRandomQuest(string randomQuest)
    {
        // Count > 2 means at least two candidates, e.g. Count 3 gives indexes 1 and 2, so a redraw
        // can differ; the check also ends the redraw loop, which could never succeed with one
        // candidate.
        if (_currentRandomQuest.Equals(randomQuest) && _currentLocationQuests.Count > 2)
            return GetRandomQuest(LoadLocalQuestConfig(true));

        // The pick is saved per location and read back by LoadQuests, so the next draw after a
        // restart also avoids it.
        _currentRandomQuest = randomQuest;
        SavePreviousRandomQuestToPlayerPrefs(_currentRandomQuest);
        return _currentRandomQuest;
    }
    /// <summary>
    /// Suffix added to the location name to form the PlayerPrefs key of the last random pick.
    /// </summary>
    private string _prevRandomQuestPrefsName = "_PrevRandomQuest";

    private void SavePreviousRandomQuestToPlayerPrefs(string previousRandomQuest)
    {
        PlayerPrefs.SetString(_currentLocationName + _prevRandomQuestPrefsName, previousRandomQuest);
        PlayerPrefs.Save();
    }

    private string GetPreviousRandomQuestFromPlayerPrefs()
    {
        return PlayerPrefs.HasKey(_currentLocationName + _prevRandomQuestPrefsName) ? PlayerPrefs.GetString(_currentLocationName + _prevRandomQuestPrefsName) : string.Empty;
    }

    /// <summary>
    /// The sequence of the current run. _questsData holds the same step objects the logics
    /// received, so the IsCompleted flags the steps set show up in what SaveQuests writes.
    /// </summary>
    UniRx.IObservable<UniRx.Unit> _currentSequence;
    private List<QuestStepData> _questsData;

    /// <summary>
    /// Sources checked in order: saved progress, then entry 0 of the config while the main line is
    /// unfinished, then a random quest (if the location has one) no sooner than four hours after the
    /// last load.
    /// </summary>
    private void LoadQuests()
    {
        Debug.Log("Persistent version");
        // Enum.Parse throws when the location name is not a Locations member, so Init must be
        // given a name that matches one.
        _currentLocationQuests = RemoteConfigSystem.GetQuestsFromPersistent((Locations)Enum.Parse(typeof(Locations), this._currentLocationName));
        string lastLoadTimeKey = _currentLocationQuestLine + "LastLoadTime";
        if (!PlayerPrefs.HasKey(lastLoadTimeKey))
        {
            // The first stored value is the current UTC date at midnight; it is replaced with the
            // full time at the end of each load that starts quests.
            PlayerPrefs.SetString(lastLoadTimeKey, TimeProvider.CurrentTimeUtc.Date.ToString(CultureInfo.InvariantCulture));
        }

        bool isMainQuestCompleted = PlayerPrefs.HasKey(_currentLocationMainQuestLineCompleted);
        // Saved progress takes priority, so a line cut off by a restart resumes with its completed
        // flags.
        if (PlayerPrefs.HasKey(_currentLocationQuestLine))
        {
            this._questsData = LoadQuestsFromSerializedState(PlayerPrefs.GetString(this._currentLocationQuestLine));
        }
        else if (!isMainQuestCompleted)
        {
            this._questsData = LoadQuestsFromSerializedState(LoadLocalQuestConfig());
        }        
        else
        {
            var pref = PlayerPrefs.GetString(lastLoadTimeKey);
            // Kept in the invariant format, so a change of the device's region reads the same time;
            // a time that does not read (saved before in the device's own format) counts as long ago.
            DateTime lastRandomQuestTime;
            DateTime.TryParse(pref, CultureInfo.InvariantCulture, DateTimeStyles.None, out lastRandomQuestTime);
            // Example: 3 hours after the last load, 10800 is under 14400, so nothing loads and the
            // NPC icon is hidden. A location with no side quest loads nothing either.
            if ((TimeProvider.CurrentTimeUtc - lastRandomQuestTime).TotalSeconds < _secondsToRandomQuest || _currentLocationQuests.Count < 2)
            {
                CloseNpcWindow();
                return;
            }

            // Loads the last pick from PlayerPrefs so GetRandomQuest can avoid repeating a quest
            // chosen in an earlier session.
            _currentRandomQuest = GetPreviousRandomQuestFromPlayerPrefs();
            var localQuest = GetRandomQuest(LoadLocalQuestConfig(true));
               
                this._questsData = this.LoadQuestsFromSerializedState(localQuest);
            
        }

        // The early return above skips this update, so the wait counts from the last load that
        // actually started quests.
        PlayerPrefs.SetString(lastLoadTimeKey, TimeProvider.CurrentTimeUtc.ToString(CultureInfo.InvariantCulture));
        RunLoadedQuests();
    }

    /// <summary>
    /// Random.Range with int arguments excludes the maximum, so a random pick lies in 1..Count-1
    /// and never returns entry 0; Count 4 gives 1, 2 or 3. The plain form returns entry
    /// questNumber, and the list indexer throws for an index outside the list.
    /// </summary>
    private string LoadLocalQuestConfig(bool isRandom = false, int questNumber = 0)
    {
        if (isRandom)
        {
            return this._currentLocationQuests[Random.Range(1, _currentLocationQuests.Count)];
        }
        else
        {
            return this._currentLocationQuests[questNumber];
        }
    }

    /// <summary>
    /// Counts every config entry, entry 0 included.
    /// </summary>
    public int GetNumberOfRandomQuests()
    {
        return _currentLocationQuests.Count;
    }

    /// <summary>
    /// Replaces the running line with config entry questNumber, any index including 0, and leaves
    /// the last load time and the saved random pick unchanged.
    /// </summary>
    public void ActivateRandomQuest(int questNumber) 
    {
        ClearCurrentSequence();
        _questsData = LoadQuestsFromSerializedState(LoadLocalQuestConfig(false, questNumber));
        RunLoadedQuests();
    }

    /// <summary>
    /// Builds the same key as Init, the location name plus "QuestsCompleted", so it reports whether
    /// that location's main line ever finished.
    /// </summary>
    public bool IsAllQuestsCompleted(Locations location)
    {
        string questsCompletedKey = location + "QuestsCompleted";
        return PlayerPrefs.HasKey(questsCompletedKey);
    }

    public bool HasActiveQuest()
    {
        return !_questsData.IsEmpty();
    }

    public bool IsLocationVisited(Locations location)
    {
        string questsCompletedKey = location + "QuestsCompleted";
        // A location counts as visited while it has saved progress or once its main line has been
        // recorded as done.
        return PlayerPrefs.HasKey(location + "Quests") || PlayerPrefs.HasKey(questsCompletedKey);
    }

    public void SaveQuests(string questsName)
    {
        // TypeNameHandling.All writes each step's concrete type, which loading needs in order to
        // rebuild the right step classes and which EnsureKnownQuestTypes checks; PlayerPrefs.Save
        // then writes to disk at once.
        var data = JsonUtils.GetJsonString(_questsData, TypeNameHandling.All, new DictionaryFriendlyContractResolver());
        PlayerPrefs.SetString(questsName, data);
        PlayerPrefs.Save();
    }
}

}
