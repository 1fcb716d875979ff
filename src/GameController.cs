/*
 * Keeps the player's current profile and the scene's data lists, and runs pause, time scale, train
 * spawning and freight-wagon locking. Between OnEnable and OnDisable it listens to static
 * GameEvents, PanelsManager and HUDEvents events, and turns them into profile changes (missionNow,
 * selected freight mission), state flags and marker colours. SpawnTrain builds a train from a
 * PlayerSquad's vehicles, places it from saved or spawn-point transform info, and registers it as
 * the current train that CurrentTrainPP and CurrentTrainSquad expose. A real-time coroutine adds
 * one to the profile's realtimeSeconds each second, and wagon lock times are measured against that
 * count. Most methods that touch currentProfile read it without a null check, so SetProfile or the
 * inspector must supply it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalnovio;
using UnityEngine;

/// <summary>
/// The Singleton base gives access through Singleton&lt;GameController&gt;.Instance, which
/// SpawnTrain and the mission lookups use.
/// </summary>
public class GameController : Singleton<GameController>
{
    public int distDebug = 50;

    public bool testMode;
    public EnvironmentConfiguration environmentConfiguration;
    [ColoredField(0.6f,0.9f,0.6f)]
    public Profile currentProfile;
    public ProfileSlotData currentSlot;
    [InfoDecorator("Czy załadować podzieloną scenę")]
    public bool loadBaked;
    [HideInInspector]
    public bool inTunnel;

    public List<CityObject> citiesList;
    public List<MissionPointPairData> allMissionPointPairs;
    public List<MissionPointPairData> freightMissionPointPairs;
    public List<MissionPointPairData> passengerMissionPointPairs;
    public List<CityDistancePair> cityDistancePairs;
    [HideInInspector]
    public bool newProfile;

    public Color activeMissionPointColor = new Color(1.0f, 0.078431375f, 0.078431375f);
    public Color intermediateMissionPointColor =new Color(0.8980392f, 0.6117647f, 0.0f);
    public Color inactiveMissionPointColor = new Color(0.6f, 0.6f, 0.6f);

    /// <summary>
    /// Cache behind CurrentTrainPP. It stays until the setter replaces it or the object it points
    /// at is destroyed, after which Unity's == null treats it as null and the search runs again.
    /// </summary>
    TrainPseudoPhysic _currentTrainPP;
    public List<LocoObject> locoList;
    public List<WagonObject> wagonList;
    public List<RailVehicleObject> firstSquad;
    public List<MissionPointObject> missionPointList;
    public List<PasMissionPointObject> pasMissionPointList;
    public List<PasRouteObject> pasRoutesList;

    /// <summary>
    /// SpawnTrain rebuilds this list on each call so that it holds a single player spawn point,
    /// discarding whatever the inspector put here.
    /// </summary>
    public List<TrainSpawnPoint> trainSpawnPoints;
    /// <summary>
    /// Template cloned once per spawned train. Vehicle models become its children, and its
    /// TrainSquad becomes the spawned squad.
    /// </summary>
    public GameObject trainSpawner;
    public int currentSelectecTrain;

    /// <summary>
    /// Lock length for wagons after a freight mission, in unscaled seconds. It sets both unlockTime
    /// and the unlock coroutine's wait.
    /// </summary>
    int freightWagonsUnlockRealtimeSeconds = 120;

    public GameState gameState;

    public bool cheatsEnabled;
    /// <summary>
    /// Only PauseGame and UnpauseGame set this. TimeScaleChanged reads it to hold back a new scale.
    /// </summary>
    bool gamePaused;
    // The scale chosen on the dashboard's slider, which a resume restores.
    float timeScale = 1;

    /// <summary>
    /// Handle kept so OnDisable can stop the counter; a re-enable starts a fresh one.
    /// </summary>
    Coroutine realtimeSecondsCoroutine;

    /// <summary>
    /// Start resets this to false, and it becomes true once the game scene reports loaded.
    /// </summary>
    public bool TrainEngineUnlocked = true;

    /// <summary>
    /// Markers registered through LogMissionPoint; SelectMissionPoints recolours exactly these.
    /// </summary>
    public List<UIMissionPoint> uiMissionPoints = new List<UIMissionPoint>();

    public void Start()
    {
        TrainEngineUnlocked = false;
        // The PlayerPrefs flag makes the default graphics apply only on the first launch on a
        // device, so later launches keep the player's settings.
        if (!PlayerPrefs.HasKey("DefaultGraphicSettings"))	
        {
            GameSettings.GetInstance().SetDefaultGraphicSettings();
            PlayerPrefs.SetInt("DefaultGraphicSettings", 1);
        }
        // -1 equals SleepTimeout.NeverSleep, so the screen does not dim during play.
        Screen.sleepTimeout = -1;
        // environmentConfiguration must be assigned in the inspector, since its store is read
        // without a check.
        MGPaymentSystem.GetInstance().InitStore(environmentConfiguration.store);
        Debug.Log("GameController FB init");
        FacebookManager.GetInstance().Init();
    }

    public void SetProfile(Profile profile)
    {
        currentProfile = profile;
    }

    public void LogMissionPoint(UIMissionPoint newPoint)
    {
        // Rebuilt when null, so registration still works if the field was cleared.
        if (uiMissionPoints == null)
        {
            uiMissionPoints = new List<UIMissionPoint>();
        }

        // The Contains check keeps each marker in the list once.
        if (!uiMissionPoints.Contains(newPoint))
        {
            uiMissionPoints.Add(newPoint);
        }
    }

    public void LogOutMissionPoint(UIMissionPoint newPoint)
    {
        if (uiMissionPoints == null)
        {
            uiMissionPoints = new List<UIMissionPoint>();
        }
        // Remove changes nothing for a marker that is not in the list.
        uiMissionPoints.Remove(newPoint);
    }

    /// <summary>
    /// Colours the logged markers: the first and last selected point active, the points between
    /// them intermediate, the rest (all of them when nothing is selected) inactive.
    /// </summary>
    void SelectMissionPoints(List<IMissionPointObject> missionPointsSO, bool pasMode)
    {
        foreach (UIMissionPoint marker in uiMissionPoints)
        {
            // Example: with points [A, B, C], A's marker (index 0) and C's (index 2 = Count - 1)
            // are coloured active and B's intermediate. A marker whose point is absent gets -1 and
            // is coloured inactive. A one-point list colours that point active.
            int index = missionPointsSO == null ? -1 : missionPointsSO.IndexOf(marker.Point);
            marker.GetComponent<UnityEngine.UI.Image>().color = index < 0 ? inactiveMissionPointColor
                : index == 0 || index == missionPointsSO.Count - 1 ? activeMissionPointColor : intermediateMissionPointColor;
        }
    }

    /// <summary>
    /// Requires a controlled train, because it reads _squad from CurrentTrainPP with no null check.
    /// </summary>
    public TrainLocomotivePseudoPhysic LeadingLocomotive { get { return CurrentTrainPP._squad.GetMainLoco; } } 

    public TrainPseudoPhysic CurrentTrainPP
    {
        get
        {
            // The search runs only while nothing is cached. A null result is not cached, so each
            // access with no controlled train repeats the scene-wide FindObjectsOfType.
            if (_currentTrainPP == null)
            {
                TrainEngine[] trains = FindObjectsOfType<TrainEngine>();
                foreach (var train in trains)
                {
                    // The loop has no break, so with several controlled trains the last one
                    // returned wins.
                    if (train.getTrainPseudoPhysic != null && train.getSquad != null && train.getSquad.state == TrainSquad.SquadState.Controlled)
                    {
                        _currentTrainPP = train.getTrainPseudoPhysic;
                    }
                }

            }
            return _currentTrainPP;
        }
        set { _currentTrainPP = value; }
    }

    /// <summary>
    /// Getter returns null when no train is found; the setter caches the given train's physics
    /// as the current train, with its squad.
    /// </summary>
    public TrainSquad CurrentTrainSquad
    {
        get 
        {
            if (CurrentTrainPP == null)
                return null;
            return CurrentTrainPP._squad;
        }
        set
        {
            // value must be non-null and have a TrainPseudoPhysic on its GameObject, because both
            // lines use the result unchecked.
            CurrentTrainPP = value.GetComponent<TrainPseudoPhysic>();
            CurrentTrainPP._squad = value;
        }
    }

    void Update()
    {
        // Keyboard shortcut: a user save on each frame in which S goes down.
        if (Input.GetKeyDown(KeyCode.S))
        {
            Profiles.GetInstance().SaveProfile(currentProfile, Profiles.SaveType.USERSAVE);
        }
    }

    void OnEnable()
    {
        //domyslnie to ustawione jest na 0.02
        //wieksza wartosc oznacza mniej dokladny pomiar fizyki, ale zysk
        Time.fixedDeltaTime = 0.05f;

        // These subscriptions must mirror OnDisable exactly. The events are static, so a missed
        // removal keeps calling into this object after it is disabled or destroyed.
        GameEvents.OnGameSceneLoaded += GameSceneLoaded;
        GameEvents.OnNewProfile += NewProfile;
        GameEvents.OnTrainReadyForLoadCargo += SetMissionNow;
        GameEvents.OnTrainReadyForUnloadCargo += SetMissionNow;
        GameEvents.OnDisplayFreightMission += SetDisplayFreightMission;
        GameEvents.OnGameStateChange += GameStateChange;
        GameEvents.OnSelectMissionPoints += SelectMissionPoints;
        Jalnovio.PanelsManager.OnShowPanel += PauseGame;
        Jalnovio.PanelsManager.OnHidePanel += UnpauseGame;
        HUDEvents.OnTimeScaleChanged += TimeScaleChanged;

        Debug.Log("GC on enable");
        realtimeSecondsCoroutine = StartCoroutine(realtimeSecondsUpdateCoroutine());
    }

    void OnDisable()
    {
        GameEvents.OnGameSceneLoaded -= GameSceneLoaded;
        GameEvents.OnNewProfile -= NewProfile;
        GameEvents.OnTrainReadyForLoadCargo -= SetMissionNow;
        GameEvents.OnTrainReadyForUnloadCargo -= SetMissionNow;
        GameEvents.OnDisplayFreightMission -= SetDisplayFreightMission;
        GameEvents.OnGameStateChange -= GameStateChange;
        GameEvents.OnSelectMissionPoints -= SelectMissionPoints;
        Jalnovio.PanelsManager.OnShowPanel -= PauseGame;
        Jalnovio.PanelsManager.OnHidePanel -= UnpauseGame;
        HUDEvents.OnTimeScaleChanged -= TimeScaleChanged;
        // Clearing the handle means a second OnDisable skips the stop.
        if (realtimeSecondsCoroutine != null)
        {
            StopCoroutine(realtimeSecondsCoroutine);
            realtimeSecondsCoroutine = null;
        }
    }

    void NewProfile()
    {
        // Raised through GameEvents.NewProfile; nothing here clears the flag again.
        newProfile = true;
    }

    void GameStateChange(GameState gameStateArg)
    {
        gameState = gameStateArg;
    }

    public int GetPlayerLevel()
    {
        return currentProfile.GetPlayerLevel(-1);
    }

    /// <summary>
    /// Penalises every active mission at once: it flags the passenger mission and adds one fine to
    /// each freight mission. Missing lists and null entries are skipped.
    /// </summary>
    public void LawViolation()
    {
        if (currentProfile != null)
        {

            if (currentProfile.currentPasMission != null)
            {
                currentProfile.currentPasMission.speedLimitExcedeed = true;
            }
            
            if (currentProfile.CurrentMissions != null)
            {
                for (int i = 0; i < currentProfile.CurrentMissions.Count; i++)
                {
                    if (currentProfile.CurrentMissions[i] != null)
                    {
                        currentProfile.CurrentMissions[i].trafficFines++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts unscaled seconds, so playtime and wagon unlock times keep advancing while
    /// Time.timeScale is 0 during a pause. Counts once a profile is set (none in the menu before Play).
    /// </summary>
    IEnumerator realtimeSecondsUpdateCoroutine()
    {
        while(true)
        {
            yield return new WaitForSecondsRealtime(1f);
            // Ticks in whole seconds. A partial second before a disable is lost, and a tick with
            // no profile is dropped rather than kept.
            if (currentProfile != null)
                currentProfile.profileData.realtimeSeconds += 1;
        }
    }

    void GameSceneLoaded()
    {
        TrainEngineUnlocked = true;
    }
    /// <summary>
    /// Builds the GameObject for a PlayerSquad, links the two both ways (PlayerSquad.trainSquad and
    /// TrainSquad.playerSquad) and autosaves. With playerTrain false the train gets no engine or
    /// physics control.
    /// </summary>
    public void SpawnTrain(PlayerSquad train, TrainSpawnPoint trainSpawnPoint = null, bool playerTrain = true, MissionSlot missionSlot = null)
    {
        // A squad with no vehicles returns before anything is created or saved.
        if (train.playerRailVehicles == null || train.playerRailVehicles.Count == 0)
        {
            Debug.LogError("Sklad bezwagoniasty, skip spawn train!");
            return;
        }

        trainSpawnPoints.Clear();
        // At least one TrainSpawnPoint with playerTrain set must exist, because element 0 is taken
        // unchecked. With several, whichever FindObjectsOfType lists first is used, and Unity does
        // not guarantee that order.
        var allSpawnpoints = FindObjectsOfType<TrainSpawnPoint>().Where(t => t.playerTrain == true).ToArray();
        trainSpawnPoints.Add(allSpawnpoints[0]);
        for (int i = 0; i < trainSpawnPoints.Count; i++)
        {
            if (trainSpawnPoints[i] != null)
            {
                // Runs before the placement loop below, which uses a point only when its
                // info.spline is set.
                trainSpawnPoints[i].FindNearestSpline();
            }
        }
        if (trainSpawnPoints[0] == null)
        {
            Debug.LogError("trains spawnpoint = null!");
        }

        GameObject trainGO = Instantiate(trainSpawner);
        trainGO.name = "NewTrain";
        if (!playerTrain)
        {
            // Destroy is deferred to the end of the frame, so these components still exist for the
            // rest of this call.
            Destroy(trainGO.GetComponent<TrainEngine>());
            Destroy(trainGO.GetComponent<TrainPseudoPhysic>());
        }

        // Tracks the last prefab name so that runs of identical vehicles load once. For Loco, Car,
        // Car, Loco there are three loads: Loco, Car, Loco.
        string _oldPrefabName = string.Empty;
        string _folderLink = string.Empty;

        GameObject prefab=null;
        foreach (PlayerRailVehicle vehicle in train.playerRailVehicles)
        {
    
            if (vehicle.railVehicleSO == null)
            {
                Debug.LogError("railVehicle.railVehicleObject == null !!");
                continue;
            }

            string actualPrefabName = vehicle.railVehicleSO.prefabName;
            if (actualPrefabName != _oldPrefabName)
            {
                _oldPrefabName = actualPrefabName;
                // Exact type test: only DieselLocoObject loads from the loco folder. Every other
                // type, subclasses of it included, loads from the cars folder.
                if (vehicle.railVehicleSO.GetType().Equals(typeof(DieselLocoObject)))
                {
                    _folderLink = "Prefabs/Trains/Locos/";
                }
                else
                {
                    _folderLink = "Prefabs/Trains/Cars/";
                }

                prefab = Resources.Load<UnityEngine.GameObject>(_folderLink + _oldPrefabName);
            }

            // Parts are parented under the train in vehicle order, and each instance is stored on
            // its vehicle.
            GameObject newTrainPart = Instantiate(prefab, trainGO.transform);
            vehicle.InstantiatedRailVehicleGO = newTrainPart;

            string _actualPrefabBName = vehicle.railVehicleSO.prefabBName;
            // Optional second model from the same folder; it is neither stored on the vehicle nor
            // given a mission link.
            if (_actualPrefabBName != string.Empty)
            {
                GameObject prefabB = Resources.Load<UnityEngine.GameObject>(_folderLink + _actualPrefabBName);
                Instantiate(prefabB, trainGO.transform);
            }

            // Wagons that carry this component get a link back to their PlayerRailVehicle.
            TrainWagonMissionSlot MissionComponent = newTrainPart.GetComponent<TrainWagonMissionSlot>();
            if (MissionComponent != null)
            {
                MissionComponent.playerVehicle = vehicle;
            }
        }

        if (train.transformInfo != null)
        {
            TrainSquad _squad = trainGO.GetComponent<TrainSquad>();
            float _outDistance;
            // A saved transform puts the train back where it was; _outDistance is only logged.
            _squad.SetSaveInfo(train.transformInfo, out _outDistance);
            Debug.Log("Pat's SetSaveInfo call, precision :"+_outDistance);
        }
        else
        {
            // First spawn: copies the spawn point's placement into the squad and stores a copy on
            // the PlayerSquad, so the next spawn takes the saved branch. If no point has a spline,
            // the squad keeps its default transform info.
            for (int i = 0; i < trainSpawnPoints.Count; i++)
            {
                if (trainSpawnPoints[i] != null && trainSpawnPoints[i].info.spline!= null)
                {
                    trainGO.GetComponent<TrainSquad>().transformInfo.CopySettings(trainSpawnPoints[i].info);
                        train.transformInfo = new RailwayLaneController.TransformInfo(trainGO.GetComponent<TrainSquad>().transformInfo);
                    break;
                }
            }
        }
        trainGO.SetActive(true);

        TrainSquad trainSquad = trainGO.GetComponent<TrainSquad>();
        train.trainSquad = trainSquad;

        // A player train becomes the current train through the CurrentTrainSquad setter and is
        // announced through TrainEvents; any other train is marked Free.
        if (playerTrain)
        {
            ImmovableObjects.AttachTransform(trainSquad);
            Singleton<GameController>.Instance.CurrentTrainSquad = trainSquad;
            Singleton<TrainEvents>.Instance.PlayerTrainSpawn(trainSquad);    
        }
        else
        {
            trainSquad.state = TrainSquad.SquadState.Free;
            MovableObjects.AttachTransform(trainSquad);
        }
        trainSquad.playerSquad = train;
        train.ReflectCargo();

        // Autosave runs after every spawn that gets this far, non-player trains included.
        Profiles.GetInstance().SaveProfile(Jalnovio.Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
    }

    public void LockWagonsAfterFreigtMission(MissionSlot freightMission, bool doLock)
    {
        // The cast requires every entry in playerWagons to be a PlayerWagon.
        foreach (PlayerWagon wagon in currentProfile.playerWagons.Where(w=>((PlayerWagon)w).mission == freightMission))
        {
            wagon.lockedAfterFreightMission = doLock;
            if (doLock)
            {
                wagon.lockedAfterFreightMission = true;
                // Example: with realtimeSeconds at 1000, unlockTime becomes 1120.
                wagon.unlockTime = currentProfile.profileData.realtimeSeconds + freightWagonsUnlockRealtimeSeconds;
            }
            else
                wagon.UnlockAfterFreightMission();
        }
        // One coroutine per locked mission. It waits in real time, so pausing does not delay the
        // unlock.
        if (doLock)
            StartCoroutine(UnlockFreightWagonsCoroutine(freightMission, freightWagonsUnlockRealtimeSeconds));
    }

    public void ReconectAfterFreightMission(PlayerSquad playerSquad, MissionSlot freightMission)
    {
        if (playerSquad == null || freightMission == null)
        {
            Debug.LogError("ReconectAfterFreightMission nul error!");
            return;
        }

        // Iterates over a copy because the loop removes from the list it walks. Example: [Loco, W1
        // on M, W2 on another mission] with M moves Loco and W2 to the profile's main squad and
        // leaves W1 behind.
        foreach (var wagon in playerSquad.playerRailVehicles.ToList())
        {
            if (wagon.IsLoco())
            {
                currentProfile.playerSquad.playerRailVehicles.Add(wagon);
                playerSquad.playerRailVehicles.Remove(wagon);
            }
            else if (((PlayerWagon)wagon).mission != freightMission)
            {
                currentProfile.playerSquad.playerRailVehicles.Add(wagon);
                playerSquad.playerRailVehicles.Remove(wagon);
            }
        }
    }

    /// <summary>
    /// Returns the first squad whose list holds the vehicle by ==, or null.
    /// currentProfile.playerSquads must be non-null.
    /// </summary>
    public PlayerSquad GetPlayerSquadContainsVehicle(PlayerRailVehicle vehicle)
    {
        foreach (PlayerSquad squad in currentProfile.playerSquads)
        {
            foreach (PlayerRailVehicle v in squad.playerRailVehicles)
            {
                if (v == vehicle)
                    return squad;
            }
        }
        return null;
    }

    public void CheckWagonsForLock()
    {
        // Passes every wagon flagged locked to UnlockAfterFreightMission, whatever its unlockTime.
        foreach (PlayerWagon wagon in currentProfile.playerWagons.Where(w => ((PlayerWagon)w).lockedAfterFreightMission == true))
        {
            wagon.UnlockAfterFreightMission();
        }
    }

    private IEnumerator UnlockFreightWagonsCoroutine(MissionSlot freightMission, int time)
    {
        Debug.Log("Start lock wagon coroutine");
        yield return new WaitForSecondsRealtime(time);
        if (freightMission == null)
        {
            Debug.Log("Unlock freightMission = null!");
            yield break;
        }
        // The profile is read after the wait, so the wagons come from whichever profile is current
        // then. Only freight wagons are unlocked here, unlike the lock step.
        foreach (PlayerWagon wagon in Jalnovio.Singleton<GameController>.Instance.currentProfile.playerWagons
                .Where(w => w.IsFreightWagon() && ((PlayerWagon)w).mission == freightMission))
        {
            wagon.UnlockAfterFreightMission();
            Debug.Log("Unlock wagon, mission: " + freightMission.product.productName);
        }
    }

    /// <summary>
    /// Only adds the wagon; no price or balance is touched here.
    /// </summary>
    public void BuyWagon(WagonObject wagonSO)
    {
        PlayerWagon playerWagon = new PlayerWagon(wagonSO);
        currentProfile.playerWagons.Add(playerWagon);
    }

    public int GetWagonCount(WagonObject wagonSO)
    {
        return -1;
    }

    public bool IsGamePaused()
    {
        return gamePaused;
    }

    /// <summary>
    /// Hooked to PanelsManager.OnShowPanel, so showing any panel stops scaled time. Unscaled waits,
    /// such as the seconds counter, keep running.
    /// </summary>
    public void PauseGame()
    {
        Time.timeScale = 0;
        gamePaused = true;
        Singleton<GameEvents>.Instance.GamePaused();
    }

    public void UnpauseGame()
    {
        // Restores the slider's scale, not 1. With the slider at 2.0, showing a panel sets 0 and
        // hiding it sets 2.0 again.
        Time.timeScale = timeScale;
        gamePaused = false;
        Singleton<GameEvents>.Instance.GameUnpaused();
    }

    /// <summary>
    /// A scale chosen during a pause waits for the resume.
    /// </summary>
    void TimeScaleChanged(float value)
    {
        timeScale = value;
        if (!gamePaused)
            Time.timeScale = value;
        // Example: 1.5 shows "1.5x" and 2 shows "2.0x".
        TrainDashboard.Instance.SetTimeScaleText = value.ToString("0.0") + "x";
    }

    void SetMissionNow(MissionSlot mission)
    {
        // Both the load-ready and unload-ready events arrive here, so missionNow holds the mission
        // of whichever fired last.
        currentProfile.missionNow = mission;
    }

    void SetDisplayFreightMission(MissionSlot freightMission)
    {
        if (freightMission == null)
        {
            // -1 marks no selection. Ids from GenerateId start at 1, so GetFreightMissionById
            // finds nothing for it.
            currentProfile.selectedFreightMissionID = -1;
            return;
        }
        currentProfile.selectedFreightMissionID = freightMission.id;
    }

    public MissionSlot GetSelectedFreightMission()
    {
        return GetFreightMissionById(currentProfile.selectedFreightMissionID);
    }

    public bool HasAnyMissionChosen()
    {
        // CurrentMissions must be non-null; any freight mission or a passenger mission counts.
        if (currentProfile.CurrentMissions.Count > 0 || currentProfile.currentPasMission != null)
        {
            return true;
        }
        return false;
    }

    public int GenerateId()
    {
        // The int overload of Random.Range excludes the upper bound, so ids run from 1 to
        // Int32.MaxValue - 1 and are never 0 or -1.
        return UnityEngine.Random.Range(1, Int32.MaxValue);
    }

    public PasMission GetPasMissionById(int id)
    {
        // Only the single current passenger mission can match.
        if (Jalnovio.Singleton<GameController>.Instance.currentProfile.currentPasMission != null && Jalnovio.Singleton<GameController>.Instance.currentProfile.currentPasMission.id == id)
            return Jalnovio.Singleton<GameController>.Instance.currentProfile.currentPasMission;
        return null;
    }

    public MissionSlot GetFreightMissionById(int id)
    {
        // Linear search over the current freight missions; the first id match wins, and null is
        // returned otherwise.
        foreach (MissionSlot mission in Jalnovio.Singleton<GameController>.Instance.currentProfile.CurrentMissions)
        {
            if (mission.id == id)
                return mission;
        }
        return null;
    }

    /// <summary>
    /// Stored in gameState whenever GameEvents.GameStateChange is raised.
    /// </summary>
    public enum GameState
    {
        Init,
        Dealer,
        Garage,
        Pause,
        Missions,
        Game,
        DoorsOpen,
        NotSet,
        CAREER_SELECT
    };

    /// <summary>
    /// Serializable so the inspector can edit the pair lists. The two points are typed only as
    /// ScriptableObject.
    /// </summary>
    [Serializable]
    public class MissionPointPairData
    {
        public ScriptableObject missionPoint1SO;
        public ScriptableObject missionPoint2SO;
        public int distance;
    }

    [Serializable]
    public class CityDistancePair
    {
        public CityObject city_1;
        public CityObject city_2;
        public int distance;
    }
}
