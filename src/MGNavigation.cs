/*
 * Finds a route over the registered lanes from the vehicle, or from a given start, to a target
 * point, and draws it as a polyline. The line is drawn either with a LineRenderer or with
 * VectorLine, in a vehicle view or in a map view raised by mapHeight. FindAndDrawPath fills shared
 * instance fields, then starts Compute on a worker thread and a coroutine that waits for
 * isComputing to clear before drawing. Compute runs the lane search into the static pathEdges,
 * ordered from the target lane back to the start lane, and SetLinePoints samples the lane splines
 * into points that run from the target to the vehicle. NavigationUpdate, called each cycle, pins
 * the last point to the vehicle, trims passed points and lanes, and requests a new route when the
 * vehicle strays; it also tracks the current lane for speed limits, handing a full lane scan to a
 * second thread when needed. The singleton and the static fields are shared between the main
 * thread and these worker threads.
 */
using UnityEngine; 
using System;
using System.Collections.Generic;
using Vectrosity;
using System.Threading;
using System.Collections;
using Jalnovio;

/// <summary>
/// One scene-wide instance is kept by GetInstance and Awake, and the static methods reach it
/// through the instance field.
/// </summary>
public class MGNavigation : MonoBehaviour 
{
    /// <summary>
    /// VEHICLE draws the polyline for the vehicle camera at track height, while MAP samples it more
    /// coarsely, lifts it by mapHeight and draws it for the map camera.
    /// </summary>
    public enum NavigationDrawMode
    {
        VEHICLE, MAP
    }
    /// <summary>
    /// Selects the renderer: LineRenderer uses tmpLineRenderer for both views, and Vectrocity uses
    /// the two VectorLine objects built in Awake.
    /// </summary>
    public enum NavigationDrawType
    {
        LineRenderer, Vectrocity
    }
    public Texture lineTexture;
    /// <summary>
    /// Applied to the map VectorLine in Awake when it is set.
    /// </summary>
    public Texture mapLineTexture;
    /// <summary>
    /// Width of the vehicle-view line, and also the smallest horizontal gap AddPoint keeps between
    /// consecutive vehicle-view points.
    /// </summary>
    public float lineWidth = 1f;
    /// <summary>
    /// Width of the map-view line and the smallest horizontal gap AddPoint keeps between map
    /// points; with onMapResolution at 400, a sample 400 units past the last kept point is skipped
    /// and the one at 800 is kept.
    /// </summary>
    public float mapLineWidth = 600f;
    /// <summary>
    /// Height added to every sampled point and to the vehicle point, so the line sits above the
    /// lane splines.
    /// </summary>
    public float trackHeight = 1f;

    [DisableEdit]
    public List<MGAiLane> mLanes = new List<MGAiLane>();
    /// <summary>
    /// Vehicle-view polyline, running from the target side to the vehicle; NavigationUpdate
    /// overwrites its last entry with the vehicle position, and Awake hands it to the vehicle
    /// VectorLine.
    /// </summary>
    private List<Vector3> mPoints = new List<Vector3>();
    /// <summary>
    /// Map-view polyline, the list the map VectorLine is created with.
    /// </summary>
    private List<Vector3> mMapPoints = new List<Vector3>();
    /// <summary>
    /// Fed by AddResetPoint and scanned by GetClosestResetPoint.
    /// </summary>
    private List<Vector3> mResetPoints = new List<Vector3>();

    /// <summary>
    /// Vehicle-view sampling step reached at resolutionFadeDist or farther from the vehicle;
    /// CheckUserResolution shrinks the step toward minResolution near the vehicle.
    /// </summary>
    public int userResolution = 50;
    public string mapLayerName = "Map";
    public LayerMask collisionMask;
    /// <summary>
    /// Fixed sampling step along the lanes in map mode.
    /// </summary>
    public float onMapResolution = 400f;
    /// <summary>
    /// Lanes the last built polyline passes over; NavigationUpdate reroutes when the axle is on a
    /// lane not in this set, and UpdateCollections removes lanes as the axle leaves them.
    /// </summary>
    private HashSet<MGAiLane> usedLanes = new HashSet<MGAiLane>();

    public UnityEngine.UI.Text debugSpeedLimit;
    private VectorLine mVectorLine;
    private VectorLine mMapVectorLine;
    public Camera mCurrentCam;
    public static CityObject[] _cachedCities;
    #region NAVIGATION FIELDS
    /// <summary>
    /// WaitForDataCoroutine sets this once a search finishes, and Disable clears it;
    /// NavigationUpdate follows the vehicle and redraws only while it is true.
    /// </summary>
    private bool mIsEnabled;
    /// <summary>
    /// Distance from the vehicle to its projection on mCurrentLane; a value above 10 triggers the
    /// threaded full lane scan.
    /// </summary>
    private float mDistFromCurrentLane = float.MaxValue;
    /// <summary>
    /// Route of the last search, written by the worker thread; the endNode of index 0 is the target
    /// lane and the startNode of the last edge is the lane the route starts on, which is the order
    /// SetLinePoints and GetPathLength read it in.
    /// </summary>
    public static List<MGAlgorithm.GraphEdge<MGAiLane>> pathEdges;
    private List<MGAiLane> searchedLanes = new List<MGAiLane>();
    /// <summary>
    /// Estimated route length, resolution times the number of gaps between points;
    /// WaitForDataCoroutine draws only when it is above zero.
    /// </summary>
    public float distanceRemaining;
    public bool debugResetMode;

    /// <summary>
    /// Extra height added to every map-mode point, lifting the map line above the vehicle-view
    /// height.
    /// </summary>
    public float mapHeight = 300f;
    /// <summary>
    /// Cached in OnEnable from mapLayerName; the LineRenderer switches to it in the map states and
    /// back to defaultLayerIndex, its layer at enable time, otherwise.
    /// </summary>
    private int mapLayerIndex;
    private int defaultLayerIndex;
    #endregion

    #region DRAWING FIELDS
    /// <summary>
    /// Points list currently being built and drawn; it refers to mPoints or mMapPoints according to
    /// the mode chosen by SetUpDrawData or SwitchView, so clearing it clears that list.
    /// </summary>
    private List<Vector3> points;
    /// <summary>
    /// The VectorLine matching points, handed to the wait coroutine for drawing.
    /// </summary>
    private VectorLine vecLine;
    /// <summary>
    /// Start of the current request; in vehicle mode the vehicle position replaces the caller's
    /// start.
    /// </summary>
    private Vector3 startPos;
    private Vector3 endPos;
    /// <summary>
    /// Mode of the last search request; GetPath takes the axle's lane as the start only when this
    /// is VEHICLE.
    /// </summary>
    private NavigationDrawMode drawMode;
    /// <summary>
    /// Step passed by the caller, used for distanceRemaining and for NavigationUpdate's two-point
    /// reroute distance; the actual sample spacing comes from userResolution or onMapResolution.
    /// </summary>
    public float resolution;
    private Vector3 vehicleTarget = Vector3.zero;

    /// <summary>
    /// Set on the main thread before the worker starts and cleared by Compute on the worker; the
    /// wait coroutine and NavigationUpdate both wait on it.
    /// </summary>
    private bool isComputing;
    /// <summary>
    /// The single live wait coroutine; SetUpInstance stops the previous one before starting a new
    /// one, so an older request cannot draw.
    /// </summary>
    private IEnumerator currentCoroutine;
    /// <summary>
    /// Static, so FindAndDrawPath, GetDistance and OnDestroy can join a search that is still
    /// running.
    /// </summary>
    private static Thread pathfindingThread;
    /// <summary>
    /// Thread of the full lane scan started by NavigationUpdate, joined in OnDestroy.
    /// </summary>
    private static Thread laneLookupThread;
    /// <summary>
    /// Sample step right at the vehicle in the vehicle view.
    /// </summary>
    private float minResolution = 3f;
    /// <summary>
    /// Distance from the vehicle over which the step grows from minResolution to userResolution.
    /// </summary>
    public float resolutionFadeDist = 500f;
    #endregion

    public MGVehicleNavigator currentNavigator;
    [DisableEdit]
    public Vector3 vehiclePositionOffset;
    /// <summary>
    /// The front axle and its lane controller are looked up once through the
    /// TrainLocomotivePseudoPhysic under the navigator and kept for later calls; the controller's
    /// info gives the lane the vehicle is on and its distance along it.
    /// </summary>
    private GameObject firstAxle;
    private RailwayLaneController firstAxleController;
    private TrainLocomotivePseudoPhysic tmpPseudoPhysics;
    public LineRenderer tmpLineRenderer;
    public NavigationDrawType drawMethod;
    private static List<MGAiLane> startLanes;
    private static List<MGAiLane> removedLanes;

    #region SINGLETON
    private static MGNavigation instance = null;
    /// <summary>
    /// Returns the cached instance, or finds one in the scene and caches it; when the scene has
    /// none, FindObjectOfType gives null.
    /// </summary>
    public static MGNavigation GetInstance()
    {
        if (instance != null)
        {
            return instance;
        }
        else
        {
            instance = FindObjectOfType<MGNavigation>();
            return instance;
        }
    }
    #endregion

    /// <summary>
    /// Axle lane seen by the previous UpdateCollections call; when the axle moves to another lane,
    /// the edges starting on this one are pruned.
    /// </summary>
    private static MGAiLane previousUpdateLane = null;
    private static MGAiLane currentLane = null;
    /// <summary>
    /// Lane used for speed limits and resets; NavigationUpdate keeps it current through a nearby
    /// search or the threaded full scan.
    /// </summary>
    private MGAiLane mCurrentLane = null;
    private float mSpeedingTimer;
    /// <summary>
    /// Distance along mCurrentLane of the vehicle's projection.
    /// </summary>
    private float mCurrentLaneDist;
    private Vector3 debugPos;
    /// <summary>
    /// Set when the current update has already requested a new route, so the rest of the update
    /// skips trimming and redrawing.
    /// </summary>
    private static bool recalculated = false;
    /// <summary>
    /// Waypoints for Compute; null or empty means a direct search.
    /// </summary>
    private List<Vector3> passThrough;
    /// <summary>
    /// Length of the vehicle-view polyline, cached while the map is shown or a search runs so
    /// GetPlayerDistanceToTarget still has a value then.
    /// </summary>
    private float vehicleDistance = 0;
    /// <summary>
    /// True while the full lane scan runs on laneLookupThread; NavigationUpdate skips lane tracking
    /// until it clears.
    /// </summary>
    private bool lockNavigatorUpdate;
    /// <summary>
    /// Set by UpdateLaneGlobal when the vehicle is more than 60 units from the nearest lane, and
    /// cleared on the next NavigationUpdate.
    /// </summary>
    private bool resetFlag;
    private Vector3 debugRaycastStart;
    private Vector3 debugRaycastEnd;
    /// <summary>
    /// The view currently shown; unlike drawMode it changes on SwitchView, and it decides the
    /// sampling resolution, the AddPoint spacing and which GetPath overload runs.
    /// </summary>
    private NavigationDrawMode mCurrentMode;
    [DisableEdit]
    public MGAiLane debugStartLane;
    [DisableEdit]
    public MGAiLane debugEndLane;
    public static HashSet<MGAiLane> promoteLanes;
    [Space]
    [DisableEdit]
    public double searchTime;
    /// <summary>
    /// Replaces the whole lane list with the given lanes, between UndoRecorder.Record and DirtMe on
    /// the singleton.
    /// </summary>
    public static void SetMLanes(System.Collections.Generic.IEnumerable<MGAiLane> tempList)
    {
        UndoRecorder.Record(GetInstance());
        GetInstance().mLanes.Clear();
        GetInstance().mLanes.AddRange(tempList);
        UndoRecorder.DirtMe(GetInstance());
    }
    /// <summary>
    /// The first instance becomes the singleton and, for VectorLine drawing, builds one line per
    /// view over mPoints and mMapPoints; any later instance destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            if (drawMethod == NavigationDrawType.Vectrocity)
            {
                mVectorLine = new VectorLine("GPSTrack", mPoints, lineWidth);
                mMapVectorLine = new VectorLine("MapGPSTrack", mMapPoints, mapLineWidth);
                InitVectorLine(mVectorLine);
                InitVectorLine(mMapVectorLine);
                if (lineTexture != null)
                {
                    instance.mVectorLine.texture = lineTexture;
                    instance.mVectorLine.textureScale = 1f;
                }
                if (mapLineTexture != null)
                {
                    instance.mMapVectorLine.texture = mapLineTexture;
                    instance.mMapVectorLine.textureScale = 1f;
                }
            }
            // Started for both draw methods, since it also reparents tmpLineRenderer.
            StartCoroutine(MoveVectorLinesToAnotherScene());
        }
        else
        {
            Destroy(gameObject);
        }
    }
    /// <summary>
    /// Polls every half second until MovableObjects.Instance exists, then attaches each line's
    /// transform through it and resets the local position, so each line sits at its new parent's
    /// origin.
    /// </summary>
    private IEnumerator MoveVectorLinesToAnotherScene()
    {
        YieldInstruction tmpYield = new WaitForSeconds(0.5f);
        while (MovableObjects.Instance == null)
        {
            yield return tmpYield;
        }

        if (drawMethod == NavigationDrawType.Vectrocity)
        {
            MovableObjects.AttachTransform(mVectorLine.rectTransform);
            MovableObjects.AttachTransform(mMapVectorLine.rectTransform);

            mVectorLine.rectTransform.localPosition = Vector3.zero; 
            mMapVectorLine.rectTransform.localPosition = Vector3.zero;
        }

        if (tmpLineRenderer != null)
        {
            MovableObjects.AttachTransform(tmpLineRenderer.transform);
            tmpLineRenderer.transform.localPosition = Vector3.zero;
            // Turning loop off keeps the line open between the target and the vehicle.
            tmpLineRenderer.loop = false;

        }
    }
    /// <summary>
    /// True once Awake or GetInstance has set a singleton and OnDestroy has not cleared it.
    /// </summary>
    public static bool IsActiveOnScene()
    {
        return instance != null;
    }
    private void OnDestroy()
    {
        // A search or lane lookup still running reads instance on its thread, so it is joined first.
        if (pathfindingThread != null && pathfindingThread.IsAlive)
        {
            pathfindingThread.Join();
        }
        if (laneLookupThread != null && laneLookupThread.IsAlive)
        {
            laneLookupThread.Join();
        }
        // A second copy destroyed in Awake leaves the singleton it found in place.
        if (instance == this)
        {
            instance = null;
        }
    }
    /// <summary>
    /// Caches the LineRenderer's layer, to restore it outside the map states, and the map layer
    /// index; LayerMask.NameToLayer gives -1 when mapLayerName is not a defined layer.
    /// </summary>
    private void OnEnable()
    {
        if (tmpLineRenderer != null)
        {
            defaultLayerIndex = tmpLineRenderer.gameObject.layer;
        }
        mapLayerIndex = LayerMask.NameToLayer(mapLayerName);
        // Subscribed here and unsubscribed in OnDisable, so a disabled component receives no state
        // changes.
        GameEvents.OnGameStateChange += GameStateChanged;
    }
    private void OnDisable()
    {
        GameEvents.OnGameStateChange -= GameStateChanged;
    }

    /// <summary>
    /// Acts only when a LineRenderer is set. Pause and Missions show the route on the map layer at
    /// map width, and DoorsOpen hides it. Any other state returns to vehicle width and view when a
    /// passenger mission or any mission is active, and otherwise disables navigation.
    /// </summary>
    private void GameStateChanged(GameController.GameState newState)
    {
        if (tmpLineRenderer != null)
        {
            switch (newState)
            {
                case GameController.GameState.Pause:
                    tmpLineRenderer.gameObject.SetActive(true);
                    tmpLineRenderer.gameObject.layer = mapLayerIndex;
                    tmpLineRenderer.startWidth = mapLineWidth;
                    tmpLineRenderer.endWidth = mapLineWidth;
                    SwitchView(NavigationDrawMode.MAP, NavigationDrawMode.MAP);
                    break;
                case GameController.GameState.Missions:
                    tmpLineRenderer.gameObject.SetActive(true);
                    tmpLineRenderer.gameObject.layer = mapLayerIndex;
                    tmpLineRenderer.startWidth = mapLineWidth;
                    tmpLineRenderer.endWidth = mapLineWidth;
                    SwitchView(NavigationDrawMode.MAP, NavigationDrawMode.MAP);
                    break;
                case GameController.GameState.DoorsOpen:
                    tmpLineRenderer.gameObject.SetActive(false);
                    break;
                default:
                    tmpLineRenderer.gameObject.SetActive(true);
                    tmpLineRenderer.gameObject.layer = defaultLayerIndex;
                    tmpLineRenderer.startWidth = lineWidth;
                    tmpLineRenderer.endWidth = lineWidth;
                    if (Singleton<GameController>.Instance.currentProfile.currentPasMission != null || Singleton<GameController>.Instance.currentProfile.CurrentMissions.Count >0)
                    {
                        SwitchView(NavigationDrawMode.VEHICLE, NavigationDrawMode.VEHICLE);
                    } else
                    {
                        Disable();
                    }
                    break;
            }
        }
    }
    /// <summary>
    /// Sets continuous drawing with filled joins on the "Map" layer and leaves the line inactive
    /// until a route is drawn.
    /// </summary>
    private void InitVectorLine(VectorLine vecLine)
    {
        vecLine.lineType = LineType.Continuous;
        vecLine.joins = Joins.Fill;
        vecLine.layer = LayerMask.NameToLayer("Map");
        vecLine.active = false;
    }

    /// <summary>
    /// Lanes register and unregister here; before a singleton exists the calls do nothing, because
    /// they read instance rather than GetInstance.
    /// </summary>
    public static void LogLane(MGAiLane lane)
    {
        if (instance != null)
        {
            instance.mLanes.Add(lane);
        }
    }
    public static void LogOutLane(MGAiLane lane)
    {
        if (instance != null)
        {
            instance.mLanes.Remove(lane);
        }
    }
    /// <summary>
    /// 
    /// FindAndDrawPath
    /// 
    /// Finds the path from start to end vectors,
    /// then draws a path if searching has finnished successfully.
    /// 
    /// </summary>
    /// <param name="startPos"></param>
    /// <param name="endPos"></param>
    public static void FindAndDrawPath(Vector3 startPos, Vector3 endPos, float resolution, NavigationDrawMode drawMode = NavigationDrawMode.VEHICLE, MGVehicleNavigator navigator = null, List<Vector3> passThrough = null)
    {
        // Goes through GetInstance, so instance is found and cached before the helpers below read
        // it.
        if (GetInstance().isComputing && pathfindingThread != null && pathfindingThread.IsAlive)
        {
            // A search still running is joined first (threads cannot be aborted on .NET), so two
            // threads never write the shared static pathEdges, startNode and endNode at once.
            pathfindingThread.Join();
        }
        // Caches the vehicle polyline length before the points are rebuilt for the map.
        if (instance.mCurrentMode == NavigationDrawMode.VEHICLE && drawMode == NavigationDrawMode.MAP)
        {
            instance.vehicleDistance = GetPlayerDistanceToTarget();
        }
        // Order matters: vehicle data comes first because SetUpInstance takes the vehicle start
        // from vehiclePositionOffset, and draw data comes before SetUpInstance because it chooses
        // the points list SetUpInstance clears and the VectorLine handed to the wait coroutine.
        SetUpVehicleData(navigator);
        SetUpDrawData(drawMode);

        SetUpInstance(startPos, endPos, resolution, drawMode, passThrough);
        // isComputing is already true at this point, so the coroutine started in SetUpInstance
        // waits for this thread.
        pathfindingThread = new Thread(instance.Compute);// start path calculations in a new thread.
        pathfindingThread.Start();
    }
    /// <summary>
    /// Copies the request into instance fields, seeds points with just the target, and replaces the
    /// wait coroutine.
    /// </summary>
    private static void SetUpInstance(Vector3 startPos, Vector3 endPos, float resolution, NavigationDrawMode drawMode, List<Vector3> passThrough)
    {
        instance.passThrough = passThrough;
        instance.points.Clear();
        instance.endPos = endPos;
        instance.points.Add(instance.endPos);

        // In vehicle mode the passed start is ignored in favour of the current vehicle position.
        instance.startPos = drawMode == NavigationDrawMode.VEHICLE ? instance.GetVehiclePosition() : startPos;
        instance.resolution = resolution;
        instance.drawMode = drawMode;
        instance.isComputing = true;
        instance.mCurrentMode = drawMode;

        if (instance.currentCoroutine != null)
        {
            instance.StopCoroutine(instance.currentCoroutine);
        }
        instance.currentCoroutine = instance.WaitForDataCoroutine(instance.vecLine);
        instance.StartCoroutine(instance.currentCoroutine);
    }
    /// <summary>
    /// Picks the camera VectorLine projects with, hides the LineRenderer until the new route is
    /// drawn, and points points and vecLine at the vehicle or map set with the matching width.
    /// </summary>
    private static void SetUpDrawData(NavigationDrawMode drawMode)
    {
        if (instance.mCurrentCam == null)
        {
            instance.mCurrentCam = Camera.main;
        }
        if (drawMode == NavigationDrawMode.VEHICLE)
        {
            VectorLine.SetCamera3D(instance.mCurrentCam != null ? instance.mCurrentCam : Camera.main);
        }
        else
        {
            VectorLine.SetCamera3D(CameraManager.Instance.mapCamera);
        }

        if (instance.tmpLineRenderer != null)
        {
            instance.DisableLineRenderer();
        }

        instance.points = drawMode == NavigationDrawMode.VEHICLE ? instance.mPoints : instance.mMapPoints;
        if (instance.drawMethod == NavigationDrawType.Vectrocity)
        {
            instance.vecLine = drawMode == NavigationDrawMode.VEHICLE ? instance.mVectorLine : instance.mMapVectorLine;
            instance.vecLine.SetWidth(drawMode == NavigationDrawMode.VEHICLE ? instance.lineWidth : instance.mapLineWidth);
        }
    }

    /// <summary>
    /// A passed navigator replaces the stored one, while null keeps the previous one; the offset
    /// falls back to zero while there is no navigator or the stream manager is not initialized.
    /// </summary>
    private static void SetUpVehicleData(MGVehicleNavigator navigator)
    {
        if (navigator != null)
        {
            instance.currentNavigator = navigator;
        }
        if (instance.currentNavigator != null && MGStreamManager.GetInstance() != null && MGStreamManager.GetInstance().initState)
        {
            // The lookup runs only while both firstAxle and tmpPseudoPhysics are unset, so a
            // component found once is reused on later calls.
            if (instance.firstAxle == null && instance.currentNavigator != null && instance.tmpPseudoPhysics == null)
            {
                instance.tmpPseudoPhysics = instance.currentNavigator.GetComponentInChildren<TrainLocomotivePseudoPhysic>();
                if (instance.tmpPseudoPhysics != null)
                {
                    instance.firstAxle = instance.tmpPseudoPhysics.AxleFront.gameObject;
                    instance.firstAxleController = instance.firstAxle.GetComponent<RailwayLaneController>();
                }
            }
            if (instance.firstAxle != null)
            {
                instance.vehiclePositionOffset = instance.firstAxle.transform.position;
            }
            else
            {
                instance.vehiclePositionOffset = instance.currentNavigator.transform.position;
            }
        }
        else
        {
            instance.vehiclePositionOffset = Vector3.zero;
        }
    }
    /// <summary>
    /// Convenience overload that always targets the world origin in vehicle mode.
    /// </summary>
    public static void FindAndDrawPath(Vector3 startPos, float resolution)
    {
        Vector3 target = Vector3.zero;
        target.y = 0;
        FindAndDrawPath(startPos, target, resolution, NavigationDrawMode.VEHICLE);
    }
    /// <summary>
    /// Polls at the end of every frame until the worker clears isComputing, then marks navigation
    /// enabled even for an empty route, and draws only when distanceRemaining is positive.
    /// </summary>
    private IEnumerator WaitForDataCoroutine(VectorLine vecLine)
    {

        while (isComputing)
        {
            yield return new WaitForEndOfFrame();
        }

        mIsEnabled = true;
        if (distanceRemaining > 0)
        {
            switch (instance.drawMethod)
            {
                case NavigationDrawType.LineRenderer:
                    DrawLineRenderer();
                    break;
                case NavigationDrawType.Vectrocity:
                    // The line is drawn only with two or more points; endPointsUpdate is set to 0
                    // before this full draw, while NavigationUpdate uses 5 for its per-update
                    // redraws.
                    if (vecLine.points3.Count > 1)
                    {
                        vecLine.active = true;
                        vecLine.endPointsUpdate = 0;
                        vecLine.Draw3D();
                    }
                    break;
            }
        }
    }

    public static float GetDistance(Vector3 from, Vector3 to)
    {
        // Runs the search on the calling thread once a background search has ended, from the given
        // start (map mode: not the axle's lane) into a list of its own, keeping the drawn route's
        // pathEdges and their pooled nodes and edges.
        if (pathfindingThread != null && pathfindingThread.IsAlive)
        {
            pathfindingThread.Join();
        }
        List<MGAlgorithm.GraphEdge<MGAiLane>> routeEdges = pathEdges;
        NavigationDrawMode routeMode = instance.drawMode;
        pathEdges = null;
        instance.drawMode = NavigationDrawMode.MAP;
        MGAlgorithm.freeAllNodesAndEdges = false;
        try
        {
            // pathEdges is null at this point, so GetPath fills a new list and the saved route
            // list is left untouched.
            GetPath(from, to, true, 10000, true, true);
            return GetPathLength(pathEdges);
        }
        finally
        {
            MGAlgorithm.freeAllNodesAndEdges = true;
            pathEdges = routeEdges;
            instance.drawMode = routeMode;
        }
    }
    #region PATH_SEARCH

    /// <summary>
    /// Chooses by mCurrentMode: the map view uses the overload that builds new nodes on each call,
    /// and the vehicle view uses the one that reuses startNode, endNode and the cached target lane.
    /// </summary>
    private void GetPath(Vector3 start, Vector3 end)
    {
        if (instance.mCurrentMode == NavigationDrawMode.MAP)
        {
            GetPath(start, end, true, 10000, true, true);
        }
        else
        {
            GetPath(start, MGVehicleNavigator.vehicleForward, end, true, 10000, true, true);
        }
    }
    /// <summary>
    /// The first out value is filled by the projection search, which reports a distance along the
    /// lane; laneDistance is then projected again on the returned lane with the argument 10. If no
    /// lane is found, the projection search dereferences a null lane and throws.
    /// </summary>
    private static MGAiLane GetClosestLane(Vector3 position, out float distanceFromClosestPoint, out float laneDistance, bool checkEndConnections = true)
    {
        MGAiLane lane = GetClosestLaneByProjection(position, instance.mLanes, out distanceFromClosestPoint, checkEndConnections);
        laneDistance = lane.linearSpline.GetProjectionLaneDistance(position,10);
        return lane;
    }
    /// <summary>
    /// Nodes reused across vehicle-view searches through SetLaneNode; Compute sets them to null
    /// before each waypoint leg, so each leg gets new nodes.
    /// </summary>
    private static LaneNode startNode;
    private static LaneNode endNode;
    /// <summary>
    /// Builds a new start node on the start lane (the axle's lane in vehicle mode, otherwise the
    /// nearest lane) and a target node on the lane nearest endPos, then runs the shortest-path
    /// search into pathEdges, creating the list on first use.
    /// </summary>
    private static void GetPath(Vector3 startPos, Vector3 endPos, bool canChangeLane = true, int iterationLimit = 10000, bool canRevert = false, bool returnBestPath = true)
    {
        float distanceFromLane;
        float laneDistance = 0;
        MGAiLane closestLane;
        if (instance.drawMode == NavigationDrawMode.VEHICLE && instance.firstAxleController != null && instance.firstAxleController.info != null && instance.firstAxleController.info.spline != null)
        {
            closestLane = instance.firstAxleController.info.spline;
            laneDistance = instance.firstAxleController.info.splinePosition;
            //Storing the closest lane
        }
        else
        {
            closestLane = GetClosestLane(startPos, out distanceFromLane, out laneDistance);
        }
        LaneNode node = new LaneNode(0, closestLane, endPos);
        node.canRevert = true;
        node.canChangeLane = false;
        // DistanceToTF turns the distance along the lane into the spline parameter the node stores
        // as enterLength; SetLinePoints converts it back with TFToDistance.
        node.enterLength = closestLane.linearSpline.DistanceToTF(laneDistance);
        
        //Storing the end lane
        var targetLane = GetClosestLane(endPos, out distanceFromLane, out laneDistance);
        // The straight-line distance between the two lane centres seeds the start node's distance
        // to the target.
        node.distFromTarget = Vector3.Distance(closestLane.Center, targetLane.Center); 
        LaneNode targetNode = new LaneNode(0, targetLane, endPos);
        if (pathEdges == null)
        {
            pathEdges = new List<MGAlgorithm.GraphEdge<MGAiLane>>();
        }
        MGAlgorithm.GetShortestPath<MGAiLane>(pathEdges, node, targetNode, iterationLimit, true, null, null);
    }
    
    /// <summary>
    /// Target lane cache: while endPos stays the same, the vehicle-view search skips the
    /// nearest-lane scan for the target, and NavigationUpdate compares the axle lane with it to
    /// decide arrival.
    /// </summary>
    private static MGAiLane currentEndLaneReference;
    private static MGAiLane currentStartLaneReference;
    private static Vector3 currentEndLanePosition;
    private static void GetPath(Vector3 startPos, Vector3 startOrientation, Vector3 endPos, bool canChangeLane = true, int iterationLimit = 10000, bool canRevert = false, bool returnBestPath = true)
    {
        float distanceFromLane;
        float laneDistance = 0;
        MGAiLane closestLane;
        if (instance.drawMode == NavigationDrawMode.VEHICLE && instance.firstAxleController != null && instance.firstAxleController.info != null && instance.firstAxleController.info.spline != null)
        {
            closestLane = instance.firstAxleController.info.spline;
            laneDistance = instance.firstAxleController.info.splinePosition;
            //Storing the closest lane
        }
        else
        {
            closestLane = GetClosestLane(startPos, out distanceFromLane, out laneDistance);
        }
        MGAiLane targetLane = currentEndLaneReference;
        // Unity's Vector3 != treats positions within a tiny tolerance as equal, so repeated
        // reroutes to the same target reuse the cached lane.
        if (endPos != currentEndLanePosition || targetLane == null)
        {
            targetLane = GetClosestLane(endPos, out distanceFromLane, out laneDistance);
        }
        currentStartLaneReference = closestLane;
        currentEndLaneReference = targetLane;
        currentEndLanePosition = endPos;

        instance.debugStartLane = closestLane;
        if (startNode == null)
        {
            startNode = new LaneNode(0, closestLane, endPos);
        }
        else
        {
            startNode.SetLaneNode(0, closestLane, endPos);
        }
        // Static start position handed to LaneNode for the search.
        LaneNode.mStartPosition = startPos;

        startNode.canRevert = true;
        startNode.canChangeLane = false;
        startNode.enterLength = closestLane.linearSpline.DistanceToTF(laneDistance);
        //Storing the end lane
        instance.debugEndLane = targetLane;
        startNode.distFromTarget = Vector3.Distance(closestLane.Center, targetLane.Center);
        if (endNode == null)
        {
            endNode = new LaneNode(0, targetLane, endPos);
        }
        else
        {
            endNode.SetLaneNode(0, targetLane, endPos);
        }
        if (pathEdges == null)
        {
            pathEdges = new List<MGAlgorithm.GraphEdge<MGAiLane>>();
        }
        MGAlgorithm.GetShortestPath<MGAiLane>(pathEdges, startNode, endNode, iterationLimit, true, null, null);
    }
    #endregion

    private void Compute()
    {
        // A search that throws (e.g. no lane found while the lanes are not loaded yet) draws
        // nothing, and isComputing is still cleared so the wait coroutine and later updates go on.
        try
        {
            List<MGAlgorithm.GraphEdge<MGAiLane>> tmpEdges = new List<MGAlgorithm.GraphEdge<MGAiLane>>();
            // With waypoints, the leg from the last waypoint to the end is searched first and the
            // legs then run backward to the start, so the joined list keeps the target-first order
            // of a single search; one edge is dropped where each leg meets the next.
            if (passThrough != null && passThrough.Count > 0)
            {
                // Node pooling is paused so the nodes behind edges kept from earlier legs stay
                // valid while later legs search.
                MGAlgorithm.freeAllNodesAndEdges = false;
                startNode = null;
                endNode = null;
                GetPath(passThrough[passThrough.Count - 1], endPos);
                tmpEdges.AddRange(pathEdges);
                if (tmpEdges.Count>0)
                {
                    tmpEdges.RemoveAt(tmpEdges.Count - 1);
                }
                for (int i = passThrough.Count - 2; i >= 0; i--)
                {
                    startNode = null;
                    endNode = null;
                    GetPath(passThrough[i + 1], passThrough[i]);
                    tmpEdges.AddRange(pathEdges);
                    if (tmpEdges.Count > 0)
                    {
                        tmpEdges.RemoveAt(tmpEdges.Count - 1);
                    }
                }
                startNode = null;
                endNode = null;
                GetPath(startPos, passThrough[0]);
                if (pathEdges.Count > 0)
                {
                    pathEdges.RemoveAt(0);
                }
                tmpEdges.AddRange(pathEdges);
                pathEdges = tmpEdges;
                MGAlgorithm.freeAllNodesAndEdges = true;
            }
            else
            {
                GetPath(instance.startPos, instance.endPos);
            }
            distanceRemaining = 0;
            usedLanes.Clear();
            SetLinePoints(mCurrentMode == NavigationDrawMode.MAP);
            // Assumes the points are spaced by resolution; for example, resolution 50 and 21
            // points give 1000.
            instance.distanceRemaining = instance.resolution * (points.Count - 1);
        }
        catch (Exception)
        {
            // Pooling is turned back on in case a waypoint leg threw while it was off.
            MGAlgorithm.freeAllNodesAndEdges = true;
            distanceRemaining = 0;
        }
        isComputing = false;
    }
    /// <summary>
    /// Mathf.Lerp clamps its factor to 0..1, so with the defaults the step is 3 at the vehicle,
    /// 26.5 at 250 units, and 50 from 500 units on.
    /// </summary>
    private float CheckUserResolution(Vector3 point)
    {
        float distToPoint = Vector3.Distance(GetVehiclePosition(), point);
        return Mathf.Lerp(minResolution, userResolution, distToPoint / resolutionFadeDist);
    }
    /// <summary>
    /// 
    /// SetLinePoints
    /// 
    /// Sets the points of the VectorLine according 
    /// to yield results from GetPath function.
    /// 
    /// </summary>
    private void SetLinePoints(bool mapPoints = false)
    {
        // With no route, the points list is left as it was.
        if (pathEdges == null)
        {
            return;
        }
        if (points != null)
        {
            points.Clear();
        }
        else
        {
            points = new List<Vector3>();
        }

        // The map flag is also forced on while the map view is showing, so a rebuild of the
        // vehicle path under the map view samples like the map.
        mapPoints = mapPoints || mCurrentMode == NavigationDrawMode.MAP;

        Vector3 vehPos = GetVehiclePosition();

        float res = mapPoints ? onMapResolution : userResolution;

        if (pathEdges.Count > 0)
        {
            try
            {
                for (int i = 0; i < pathEdges.Count; i++)
                {
                    MGAiLane lane;
                    float start;
                    // The first edge's endNode is the target lane: sampling starts at the
                    // projection of endPos on it and runs toward where the route meets the next
                    // lane.
                    if (i == 0)
                    {
                        lane = pathEdges[i].endNode.data;
                        usedLanes.Add(lane);
                        start = lane.linearSpline.TFToDistance(((LaneNode)pathEdges[i].endNode).enterLength);
                        float endDistance = lane.linearSpline.GetProjectionLaneDistance(endPos,10);
                        Vector3 targetPos = lane.linearSpline.InterpolateByDistance(endDistance);
                        targetPos.y += (trackHeight + (mapPoints ? mapHeight : 0));
                        // Only horizontal distances are compared, so the track and map heights do
                        // not count; a target lane passing more than 150 units from endPos drops
                        // the route, leaving points empty and clearing isComputing.
                        if (Vector2.Distance(VectorUtils.xz(targetPos), VectorUtils.xz(this.endPos)) > 150)
                        {
                            distanceRemaining = 0f;
                            isComputing = false;
                            return;
                        }
                        if (pathEdges.Count > 1)
                        {
                            MGAiLane nextLane = pathEdges[1].endNode.data;
                            float nextLaneDistToBeg = Vector3.Distance(nextLane.End, lane.Beginning);
                            float nextLaneDistToEnd = Vector3.Distance(nextLane.End, lane.End);
                            // If the next lane ends nearer this lane's beginning, the samples run
                            // back from endDistance to start; otherwise they run from endDistance
                            // to the lane's end.
                            if (nextLaneDistToBeg < nextLaneDistToEnd)
                            {
                                for (float j = endDistance; j >= start; j -= res)
                                {
                                    Vector3 pos = lane.linearSpline.InterpolateByDistance(j);
                                    pos.y += (trackHeight + (mapPoints ? mapHeight : 0));

                                    AddPoint(pos);

                                    if (!mapPoints)
                                    {
                                        res = CheckUserResolution(pos);
                                    }
                                }

                            }
                            else
                            {
                                for (float j = endDistance; j < lane.linearSpline.Length; j += res)
                                {
                                    Vector3 pos = lane.linearSpline.InterpolateByDistance(j);
                                    pos.y += (trackHeight + (mapPoints ? mapHeight : 0));
                                    AddPoint(pos);
                                    if (!mapPoints)
                                    {
                                        res = CheckUserResolution(pos);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // With a single edge only the target point is added here, and the
                            // start lane below then joins from it.
                            AddPoint(targetPos);
                        }
                    }

                    lane = pathEdges[i].startNode.data;
                    // Each lane is entered at the projection of the last point added, so
                    // consecutive lanes join without a jump, also from a one-edge path's target.
                    if (points.Count >= 1)
                    {
                        start = lane.linearSpline.GetProjectionLaneDistance(points[points.Count - 1],10);
                    }
                    else
                    {
                        start = 0;
                    }
                    // For every edge but the last, sampling stops at the projection of where the
                    // next edge's lane is entered; the last edge ends at the entry stored on its
                    // start node, which UpdateCollections keeps at the axle's position.
                    int next = Mathf.Min(i + 1, pathEdges.Count - 1); 
                    float end = 0;
                    if (i != pathEdges.Count - 1)
                    {
                        Vector3 nextP = pathEdges[next].startNode.data.linearSpline.Interpolate(((LaneNode)pathEdges[next].startNode).enterLength);
                        end = lane.linearSpline.GetProjectionLaneDistance(nextP,10);
                    }
                    else
                    {
                        end = lane.linearSpline.TFToDistance(((LaneNode)pathEdges[i].startNode).enterLength);
                    }

                    usedLanes.Add(lane);
                    // Sampling runs backward along the lane when start lies past end; Mathf.Max
                    // clamps the step so the loop stops at end without adding it, so start 120,
                    // end 20 and step 50 give samples at 120 and 70.
                    if (start > end)
                    {
                        for (float j = start; j > end; j = Mathf.Max(j - res, end))
                        {
                            Vector3 pos = lane.linearSpline.InterpolateByDistance(j);
                            pos.y += (trackHeight + (mapPoints ? mapHeight : 0));
                            AddPoint(pos);
                            if (!mapPoints)
                            {
                                res = CheckUserResolution(pos);
                            }
                        }
                    }
                    else
                    {
                        float laneLength = start > 0 ? start : lane.linearSpline.Length;
                        float laneStart = pathEdges.Count > 1 ? 0 : lane.linearSpline.GetProjectionLaneDistance(startPos,10);
                        // Forward sampling includes end only when a step lands on it exactly, so
                        // start 0, end 120 and step 50 give samples at 0, 50 and 100.
                        for (float j = start; j <= end; j += res)
                        {
                            Vector3 pos = lane.linearSpline.InterpolateByDistance(j);
                            pos.y += (trackHeight + (mapPoints ? mapHeight : 0));
                            AddPoint(pos);
                            if (!mapPoints)
                            {
                                res = CheckUserResolution(pos);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A route that fails to build is dropped whole, not drawn in part.
                points.Clear();
                return;
            }
        }

        // In vehicle mode the raised vehicle position becomes the last point, and NavigationUpdate
        // overwrites it every update.
        if (!mapPoints)
        {
            vehPos.y += (trackHeight + (mapPoints ? mapHeight : 0));
            points.Add(vehPos);
        }
    }
    /// <summary>
    /// Drops a point that is closer horizontally to the previous one than the current view's line
    /// width; in the vehicle view with width 1, a sample 0.5 units from the last one is skipped.
    /// The spacing follows mCurrentMode, not the map flag of SetLinePoints.
    /// </summary>
    private void AddPoint(Vector3 point)
    {
        if (points.Count > 0 && Vector2.Distance(VectorUtils.xz(points[points.Count - 1]), VectorUtils.xz(point)) < (mCurrentMode == NavigationDrawMode.MAP ? instance.mapLineWidth : instance.lineWidth))
        {
            return;
        }
        else
        {
            points.Add(point);
        }
    }
    /// <summary>
    /// Vehicle world position as the stream offset plus the axle offset; it carries no track
    /// height.
    /// </summary>
    private Vector3 GetVehiclePosition()
    {
        return MGStreamManager.positionOffset + vehiclePositionOffset;
    }

    /// <summary>
    /// True after a finished search until Disable runs, and false with no singleton.
    /// </summary>
    public static bool IsActive()
    {
        if (instance != null)
        {
            return instance.mIsEnabled;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Whether the lane is among the lanes the current route was sampled on; false with no
    /// singleton.
    /// </summary>
    public static bool ContainsLane(MGAiLane lane)
    {
        if (instance != null && instance.usedLanes != null)
        {
            return instance.usedLanes.Contains(lane);
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Zero when no search has run yet.
    /// </summary>
    public static float GetPathLength()
    {
        if (pathEdges == null)
        {
            return 0;
        }
        return GetPathLength(pathEdges);
    }
    /// <summary>
    /// In the vehicle view with no search running, sums the polyline's segment lengths and caches
    /// the total; otherwise it returns the cached value, so the figure stays the vehicle-view
    /// length while the map is shown.
    /// </summary>
    public static float GetPlayerDistanceToTarget()
    {
        float vehicleDistance=0;
        if (instance.mCurrentMode == NavigationDrawMode.VEHICLE && !instance.isComputing)
        {
            if (instance != null && instance.points != null)
            {
            
                for (int i = 1; i < instance.points.Count; i++)
                {
                    vehicleDistance += Vector3.Distance(instance.points[i - 1], instance.points[i]);
                }
            }
            instance.vehicleDistance = vehicleDistance;
        }
        else
        {
            vehicleDistance = instance.vehicleDistance;
        }

        return vehicleDistance;
    }
    /// <summary>
    /// Keeps the route in step with the axle: the start edge's entry follows the axle, and when the
    /// axle changes lane the previous lane leaves usedLanes and each edge starting on it is
    /// removed, walking backward so RemoveAt does not skip entries. It runs only with an axle lane,
    /// and any exception is caught and ignored.
    /// </summary>
    private static void UpdateCollections(MGAiLane currentLane)
    {
        try
        {
            if (instance.firstAxleController != null && instance.firstAxleController.info != null && instance.firstAxleController.info.spline != null)
            {
                currentLane = instance.firstAxleController.info.spline;
                // pathEdges is left alone while the worker may be writing it, but
                // previousUpdateLane still advances.
                if (!instance.isComputing)
                {
                    if (pathEdges != null && pathEdges.Count > 0)
                    {
                        (pathEdges[pathEdges.Count - 1].startNode as LaneNode).enterLength = currentLane.linearSpline.DistanceToTF(instance.firstAxleController.info.splinePosition);
                    }
                    if (previousUpdateLane != null && previousUpdateLane != currentLane)
                    {
                        if (instance.usedLanes != null)
                        {
                            instance.usedLanes.Remove(previousUpdateLane);
                        }
                        if (pathEdges != null)
                        {
                            for (int i = pathEdges.Count - 1; i >= 0; i--)
                            {
                                if (pathEdges[i].startNode.data == previousUpdateLane)
                                {
                                    pathEdges.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
                previousUpdateLane = currentLane;
            }
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// 
    /// NavigationUpdate
    /// 
    /// Update method for MGNavigation. Call from FixedUpdate or some other
    /// cyclic updater to refresh the vehicle position (line start position)
    /// and redraw the path.
    /// 
    /// </summary>
    /// <param name="navigator"></param>
    public static void NavigationUpdate(MGVehicleNavigator navigator)
    {
        if (instance == null || navigator==null)
        {
            return;
        }
        // Unlike SetUpVehicleData, this falls back to zero rather than the navigator's position
        // when there is no axle.
        instance.vehiclePositionOffset = instance.firstAxle == null ? Vector3.zero : instance.firstAxle.transform.position;

        Vector3 vehPos = instance.vehiclePositionOffset + MGStreamManager.positionOffset;

        UpdateCollections(currentLane);

        // Route following runs only in the vehicle view, once navigation is enabled and no search
        // is running; the lane tracking further down runs in every case.
        if (instance.mIsEnabled && instance.mCurrentMode == NavigationDrawMode.VEHICLE && !instance.isComputing)
        {
            vehPos.y += instance.trackHeight;
            // Arrival: within minDistToTarget of the target, navigation ends if there is no axle
            // controller or the axle is on the cached target lane.
            if (Vector3.Distance(instance.endPos, vehPos) < minDistToTarget)
            {
                if (instance.firstAxleController == null || (instance.firstAxleController !=null && instance.firstAxleController.info.spline== currentEndLaneReference))
                {
                    Disable();
                    return;
                }
            }
            int cnt = instance.mPoints.Count;
            if (cnt >= 2 && instance.mIsEnabled)
            {
               // The last point tracks the vehicle, so the line always reaches it.
               instance.mPoints[cnt - 1] = vehPos;

                Vector3 pointToVeh = Vector3.zero;
                Vector3 nextToPoint = Vector3.zero;
                // With three or more points the segment is the one ending at the point before the
                // vehicle; with exactly two, pointToVeh is zero because the last point was just
                // set to vehPos, so lineDistance comes out as 0.
                if (cnt > 2)
                {
                    pointToVeh = vehPos - instance.mPoints[cnt - 2];
                    nextToPoint = instance.mPoints[cnt - 2] - instance.mPoints[cnt - 3];
                }
                else
                {
                    pointToVeh = vehPos - instance.mPoints[cnt - 1];
                    nextToPoint = instance.mPoints[cnt - 1] - instance.mPoints[0];
                }
                // Finds the vehicle's sideways offset from the segment it is on: pointToVeh less its
                // projection onto the segment's direction.
                Vector3 projection = (Vector3.Dot(nextToPoint.normalized, pointToVeh) * nextToPoint.normalized);
                float lineDistance = (pointToVeh - projection).magnitude;

                recalculated = false;
                // A vehicle more than 50 units sideways from the segment gets a new route to the
                // polyline's first point, on the target side.
                if (lineDistance > 50 && !instance.isComputing)
                {
                    FindAndDrawPath(vehPos, instance.mPoints[0], instance.userResolution, NavigationDrawMode.VEHICLE);
                    recalculated = true;
                }
                // Also reroutes when the axle is on a lane the route does not use and the target
                // is farther away than minDistToTarget.
                if (!recalculated && instance.firstAxleController != null && !instance.usedLanes.Contains(instance.firstAxleController.info.spline) && instance.mPoints.Count > 0 && !instance.isComputing && Vector3.Distance(instance.endPos, vehPos) > minDistToTarget)
                {
                    FindAndDrawPath(vehPos, instance.mPoints[0], instance.userResolution, NavigationDrawMode.VEHICLE);
                    recalculated = true;
                }
                float angle = Vector3.Angle(navigator.GetForward(), nextToPoint);

                if (!recalculated)
                {
                    RemovePassedPoints(vehPos, cnt, pointToVeh, nextToPoint, angle);

                    // Per-update VectorLine draws use endPointsUpdate 5, while the full draws
                    // elsewhere set it to 0.
                    if (instance.drawMethod == NavigationDrawType.Vectrocity && instance.mVectorLine.endPointsUpdate != 5)
                    {
                        instance.mVectorLine.endPointsUpdate = 5;
                    }
                    switch (instance.drawMethod)
                    {
                        case NavigationDrawType.LineRenderer:
                            instance.DrawLineRenderer();
                            break;
                        case NavigationDrawType.Vectrocity:
                            instance.mVectorLine.Draw3D();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    instance.UpdateLineRenderer();
                }

            }
            // A lone point is retried as a new search toward it.
            if (!instance.isComputing && instance.mPoints.Count == 1)
            {
                FindAndDrawPath(vehPos, instance.mPoints[0], instance.userResolution, NavigationDrawMode.VEHICLE);
            }
            // With only one sample besides the vehicle point, a vehicle farther than resolution
            // from that sample gets a new search.
            if (!instance.isComputing && instance.mPoints.Count == 2)
            {
                if (Vector3.Distance(vehPos, instance.mPoints[0]) > instance.resolution)
                {
                    FindAndDrawPath(vehPos, instance.mPoints[0], instance.userResolution, NavigationDrawMode.VEHICLE);
                }
            }

        }
        // While the full lane scan runs on its thread, lane tracking waits.
        if (instance.lockNavigatorUpdate)
        {
            return;
        }
        if (instance.resetFlag)
        {
            instance.resetFlag = false;
        }
        
        instance.mSpeedingTimer += Time.deltaTime;
        // The first time, the lane comes from the axle in vehicle mode, and otherwise from a scan
        // of all lanes.
        if (instance.mCurrentLane == null)
        {
            if (instance.drawMode == NavigationDrawMode.VEHICLE && instance.firstAxleController != null && instance.firstAxleController.info != null && instance.firstAxleController.info.spline != null)
            {
                instance.mCurrentLane = instance.firstAxleController.info.spline;
            }
            else
            {
                instance.mCurrentLane = MGNavigation.GetClosestLaneByProjection(vehPos, instance.mLanes, out instance.mCurrentLaneDist);
            }
            instance.mDistFromCurrentLane = Vector3.Distance(vehPos, instance.mCurrentLane.linearSpline.InterpolateByDistance(instance.mCurrentLaneDist));
        }
        else
        {
            // After that, only the current lane's connections and the lanes of its roadway are
            // checked, and a closer one replaces the current lane.
            instance.mCurrentLaneDist = instance.mCurrentLane.linearSpline.GetProjectionLaneDistance(vehPos, 0.5f);
            instance.mDistFromCurrentLane = Vector3.Distance(vehPos, instance.mCurrentLane.linearSpline.InterpolateByDistance(instance.mCurrentLaneDist));
            instance.searchedLanes.Clear();
            instance.searchedLanes.AddRange(instance.mCurrentLane.navigationConnections);
            if (instance.mCurrentLane.parentRoadway != null)
            {
                instance.searchedLanes.AddRange(instance.mCurrentLane.parentRoadway.lanes); 
            }
            if (instance.searchedLanes.Count > 0)
            {
                float tmpLaneDist;
                MGAiLane lane = MGNavigation.GetClosestLaneByProjection(vehPos, instance.searchedLanes, out tmpLaneDist);
                float dist = Vector3.Distance(vehPos, lane.linearSpline.InterpolateByDistance(tmpLaneDist));
                if (lane != null && dist < instance.mDistFromCurrentLane)
                {
                    instance.mDistFromCurrentLane = dist;
                    instance.mCurrentLane = lane;
                    instance.mCurrentLaneDist = tmpLaneDist;
                }
            }
            // Still more than 10 units from every nearby lane: a full scan runs on
            // laneLookupThread and this update ends.
            if (instance.mDistFromCurrentLane > 10f)
            {
                instance.lockNavigatorUpdate = true;
                laneLookupThread = new Thread(instance.UpdateLaneGlobal);
                laneLookupThread.Start();
                return;
            }
        }
    }
    /// <summary>
    /// Repeatedly drops the point just before the vehicle once the vehicle has passed it, judged by
    /// an angle over 90 degrees between the vehicle's offset from that point and the segment
    /// leading to it. With the point before it (toward the target) at (0,0,0) and that point at
    /// (0,0,10), a vehicle at (0,0,12) gives 0 degrees and keeps the point, and one at (0,0,8)
    /// gives 180 degrees and removes it. The loop stops at two points.
    /// </summary>
    private static void RemovePassedPoints(Vector3 vehPos, int len, Vector3 pointToVeh, Vector3 nextToPoint, float angle)
    {
        do
        {
            len = instance.points.Count;
            if (len > 2)
            {
                pointToVeh = vehPos - instance.mPoints[len - 2];
                nextToPoint = instance.mPoints[len - 2] - instance.mPoints[len - 3];
            }
            else
            {
                pointToVeh = vehPos - instance.mPoints[len - 1];
                nextToPoint = instance.mPoints[len - 1] - instance.mPoints[0];
            }
            angle = Vector3.Angle(pointToVeh, nextToPoint);

            if (angle > 90)
            {
                if (instance.mPoints.Count > 2)
                {
                    instance.mPoints.RemoveAt(len - 2);
                }
                instance.distanceRemaining = instance.resolution * (instance.mPoints.Count - 1);
            }
        } while (angle > 90 && instance.points.Count > 2);
    }
    /// <summary>
    /// Runs on laneLookupThread: scans every lane from the navigator's static vehicle position and
    /// flags a reset when the nearest lane is more than 60 units away.
    /// </summary>
    private void UpdateLaneGlobal()
    {
        // A lookup that throws (e.g. no lane found) still clears the lock, so lane tracking goes on.
        try
        {
            instance.mCurrentLane = MGNavigation.GetClosestLaneByProjection(MGVehicleNavigator.vehiclePosition, instance.mLanes, out instance.mCurrentLaneDist);
            instance.mDistFromCurrentLane = Vector3.Distance(instance.mCurrentLane.linearSpline.InterpolateByDistance(instance.mCurrentLaneDist), MGVehicleNavigator.vehiclePosition);
            if (instance.mDistFromCurrentLane > 60)
            {
                instance.resetFlag = true;
            }
        }
        catch (Exception)
        {
        }
        instance.lockNavigatorUpdate = false;
    }
    /// <summary>
    /// Copies points into the renderer, resizing it only when the count changes; copying needs at
    /// least two points and no running search, and the renderer is enabled either way.
    /// </summary>
    private void DrawLineRenderer()
    {
        if (tmpLineRenderer != null && points != null && points.Count >= 2 && !isComputing)
        {
            if (tmpLineRenderer.positionCount != points.Count)
            {
                tmpLineRenderer.positionCount = points.Count;
            }

            tmpLineRenderer.SetPosition(0, points[0] + Vector3.up * UnityEngine.Random.value * 0.01f);
            for (int i = 1; i < points.Count; i++)
            {
                tmpLineRenderer.SetPosition(i, points[i]);
            }

            tmpLineRenderer.widthMultiplier = 1;
        }
        tmpLineRenderer.enabled = true;
    }
    private void UpdateLineRenderer()
    {
    }
    /// <summary>
    /// Called before each new search and by Disable, so an old route is not shown while the next
    /// one is computed.
    /// </summary>
    private void DisableLineRenderer()
    {
        if (tmpLineRenderer != null)
        {
            tmpLineRenderer.positionCount = 0;
            tmpLineRenderer.enabled = false;
        }
    }
    /// <summary>
    /// Gives a pose on mCurrentLane, with the distance capped 15 units before the lane's end
    /// (length 100 and distance 95 give 85). On a bidirectional roadway with two or more lanes, a
    /// tangent pointing against direction switches mCurrentLane to the other lane (index 0 to 1,
    /// anything else to 0) and re-projects oldPos. The position is lifted 0.5 units and the
    /// rotation faces the tangent.
    /// </summary>
    private static MGLinearSpline GetResetTransformValues(Vector3 oldPos, Vector3 direction, float laneDist, out Vector3 newPos, out Quaternion newRot)
    {
        laneDist = Mathf.Min(laneDist, instance.mCurrentLane.linearSpline.Length - 15);
        MGLinearSpline linearSpline = instance.mCurrentLane.linearSpline;
        Vector3 newDir = linearSpline.GetTangentByDistance(laneDist);
        if (instance.mCurrentLane.parentRoadway != null && instance.mCurrentLane.parentRoadway.bidirectional && instance.mCurrentLane.parentRoadway.laneCount > 1 && Vector3.Dot(newDir, direction) < 0)
        {
            int index = instance.mCurrentLane.laneIndex == 0 ? 1 : 0;
            instance.mCurrentLane = instance.mCurrentLane.parentRoadway.lanes[index];
            linearSpline = instance.mCurrentLane.linearSpline;
            laneDist = linearSpline.GetProjectionLaneDistance(oldPos, 0.5f);
            newDir = linearSpline.GetTangentByDistance(laneDist);
        }
        newPos = linearSpline.InterpolateByDistance(laneDist) + Vector3.up * 0.5f;
        newRot = Quaternion.LookRotation(newDir);
        return linearSpline;
    }
    public static void AddResetPoint(Vector3 point)
    {
        instance.mResetPoints.Add(point);
    }
    /// <summary>
    /// Linear scan in which ties keep the first point; with no reset points it returns
    /// Vector3.zero.
    /// </summary>
    private static Vector3 GetClosestResetPoint(Vector3 truckPosition)
    {
        float closestDist = float.MaxValue;
        Vector3 returnPoint = Vector3.zero;
        for (int i = 0; i < instance.mResetPoints.Count; i++)
        {
            Vector3 resetPoint = instance.mResetPoints[i];
            float dist = Vector3.Distance(resetPoint, truckPosition);
            if (dist < closestDist)
            {
                closestDist = dist;
                returnPoint = resetPoint;
            }
        }
        return returnPoint;
    }
    /// <summary>
    /// 
    /// SWITCH VIEW
    /// 
    /// Switches path viewing between "zoomed in" and "map view".
    /// 
    /// </summary>
    public static void SwitchView()
    {
        // Toggles only with VectorLine drawing and one of the two lines active; otherwise nothing
        // happens.
        if (instance.drawMethod == NavigationDrawType.Vectrocity)
        {
            if (instance.mVectorLine.active)
            {
                SwitchView(NavigationDrawMode.MAP, NavigationDrawMode.MAP);
            } else if (instance.mMapVectorLine.active)
            {
                SwitchView(NavigationDrawMode.VEHICLE, NavigationDrawMode.VEHICLE);
            } 
        }
    }

    /// <summary>
    /// Keeps the vehicle polyline and line but sets the view to MAP, so SetLinePoints rebuilds that
    /// polyline with map sampling and height, and with VectorLine drawing the line takes the map
    /// width.
    /// </summary>
    public static void SetMapView()
    {
        SwitchView(NavigationDrawMode.VEHICLE, NavigationDrawMode.MAP);
    }
    public static void SetVehicleView()
    {
        SwitchView(NavigationDrawMode.VEHICLE, NavigationDrawMode.VEHICLE);
    }

    /// <summary>
    /// Reports VEHICLE when there is no singleton.
    /// </summary>
    public static NavigationDrawMode GetCurrentDrawMode()
    {
        if (instance!=null)
        {
            return instance.mCurrentMode;
        }
        else
        {
            return NavigationDrawMode.VEHICLE;
        }
    }

    /// <summary>
    /// pathMode chooses the camera, polyline and line, while widthMode becomes the shown view and
    /// picks the width; leaving the map for the vehicle view with a navigator only sets the mode
    /// and asks the navigator to refresh, with no rebuild here.
    /// </summary>
    public static void SwitchView(NavigationDrawMode pathMode, NavigationDrawMode widthMode)
    {
        if (instance.mCurrentMode == NavigationDrawMode.MAP && widthMode == NavigationDrawMode.VEHICLE && instance.currentNavigator != null)
        {
            instance.mCurrentMode = widthMode;
            instance.currentNavigator.RefreshGPS();
            return;
        }

        if (instance.mCurrentMode == NavigationDrawMode.VEHICLE && widthMode == NavigationDrawMode.MAP)
        {
            instance.vehicleDistance = GetPlayerDistanceToTarget();
        }
        // Set before SetLinePoints, so its sampling follows the new view.
        instance.mCurrentMode = widthMode;
        if (instance.drawMethod == NavigationDrawType.Vectrocity)
        {
            if (pathMode == NavigationDrawMode.VEHICLE)
            {
                VectorLine.SetCamera3D(instance.mCurrentCam != null ? instance.mCurrentCam : Camera.main);
            }
            else
            {
                VectorLine.SetCamera3D(CameraManager.Instance.mapCamera);
            }
            instance.points = pathMode == NavigationDrawMode.VEHICLE ? instance.mPoints : instance.mMapPoints;
            instance.vecLine = pathMode == NavigationDrawMode.VEHICLE ? instance.mVectorLine : instance.mMapVectorLine;
        }


        // Points are rebuilt on the calling thread from the stored pathEdges, and nothing is
        // searched again.
        switch (pathMode)
        {
            case NavigationDrawMode.VEHICLE:
                instance.DisableLineRenderer();
                instance.SetLinePoints(false);
                break;
            case NavigationDrawMode.MAP:
                instance.SetLinePoints(true);
                break;
            default:
                break;
        }
        // Redrawn only when navigation is enabled, and the other line is deactivated so that only
        // one view shows.
        if (instance.mIsEnabled)
        {
            switch (instance.drawMethod)
            {
                case NavigationDrawType.LineRenderer:
                    instance.DrawLineRenderer();
                    break;
                case NavigationDrawType.Vectrocity:
                    if (pathMode == NavigationDrawMode.MAP)
                    {

                        instance.mVectorLine.active = false;
                        instance.mMapVectorLine.SetWidth(widthMode == NavigationDrawMode.MAP ? instance.mapLineWidth : instance.lineWidth);
                        instance.mMapVectorLine.active = true;
                        instance.mMapVectorLine.endPointsUpdate = 0;
                        instance.mMapVectorLine.Draw3D();
                    } else
                    {
                        instance.mMapVectorLine.active = false;
                        instance.mVectorLine.SetWidth(widthMode == NavigationDrawMode.MAP ? instance.mapLineWidth : instance.lineWidth);
                        instance.mVectorLine.active = true;
                        instance.mVectorLine.endPointsUpdate = 0;
                        instance.mVectorLine.Draw3D();
                    }

                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// 
    /// DISABLE
    /// 
    /// Disables navigation. Flag mIsEnabled = false,
    /// effectively ends all the drawing and stuff.
    /// 
    /// </summary>
    public static void Disable()
    {
        // Clears the drawn state but leaves pathEdges; the static lane trackers are reset even
        // when there is no singleton.
        if (instance != null)
        {
            if (instance.drawMethod == NavigationDrawType.Vectrocity)
            {
                instance.mVectorLine.active = false;
                instance.mMapVectorLine.active = false;
            }
            instance.mIsEnabled = false;
            instance.distanceRemaining = 0;
            instance.DisableLineRenderer();
            if (instance.points != null)
            {
                instance.points.Clear();
            }
            if (instance.mPoints != null)
            {
                instance.mPoints.Clear();
            }
            if (instance.searchedLanes != null)
            {
                instance.searchedLanes.Clear();
            }
            if (instance.usedLanes != null)
            {
                instance.usedLanes.Clear();
            }
        }
        currentLane = null;
        previousUpdateLane = null;
    }
    /// <summary>
    /// 
    /// GET PATH LENGTH
    /// 
    /// Returns the total length of the given path.
    /// 
    /// </summary>
    /// <returns></returns>
    public static float GetPathLength(List<MGAlgorithm.GraphEdge<MGAiLane>> path)
    {
        // Sums every edge length plus the full length of the target lane on the first edge, so
        // edges of 100 and 50 with an 80-unit target lane give 230; an empty list gives 0.
        float length = 0;
        for (int i = 0; i < path.Count; i++)
        {
            length += path[i].length;
        }
        if (path.Count > 0)
        {
            length += path[0].endNode.data.linearSpline.Length;
        }
        return length;
    }
    /// <summary>
    /// Picks the lane whose closest spline point is nearest, with ties keeping the earlier lane. If
    /// that lane has no navigation connections and belongs to a bidirectional roadway with more
    /// than one lane, the other lane (index 0 or 1) is returned instead, while the out distance
    /// stays that of the first lane. With no usable lane and checkEndConnections set, closestLane
    /// is null and the check throws.
    /// </summary>
    public static MGAiLane GetClosestLane(Vector3 position, List<MGAiLane> lanes, out float distFromClosestPoint, bool checkEndConnections = true)
    {
        float minDist = float.MaxValue;
        MGAiLane closestLane = null;
        distFromClosestPoint = 0f;
        for (int i = 0; i < lanes.Count; i++)
        {
            MGAiLane lane = lanes[i];
            if (lane != null && lane.linearSpline != null)
            {
                var closestPoint = lane.linearSpline.GetClosestPoint(position);
                var dist = Vector3.Distance(position, closestPoint);
                if (dist < minDist)
                {
                    minDist = dist;
                    closestLane = lane;
                    distFromClosestPoint = dist;
                }
            }
        }
        if (checkEndConnections && closestLane.navigationConnections.Count == 0 && closestLane.parentRoadway != null && closestLane.parentRoadway.laneCount > 1 && closestLane.parentRoadway.bidirectional)
        {
            int otherIndex = closestLane.laneIndex == 0 ? 1 : 0;
            closestLane = closestLane.parentRoadway.lanes[otherIndex];
        }
        return closestLane;
    }
    /// <summary>
    /// Makes the same choice by projected point instead of closest point, and ignoreShort skips
    /// lanes 40 units long or shorter; after a switch to the opposite lane, laneDistance is
    /// projected again on that lane.
    /// </summary>
    public static MGAiLane GetClosestLaneByProjection(Vector3 position, List<MGAiLane> lanes, out float laneDistance, bool checkEndConnections = true, bool ignoreShort = false)
    {
        float minDist = float.MaxValue;
        laneDistance = 0;
        MGAiLane closestLane = null;
        for (int i = 0; i < lanes.Count; i++)
        {
            MGAiLane lane = lanes[i];
            if (lane != null && lane.linearSpline != null)
            {
                float dist = lane.linearSpline.GetProjectionLaneDistance(position, 1f);
                Vector3 p = lane.linearSpline.InterpolateByDistance(dist);
                var closestPointDist = Vector3.Distance(position, p);
                if (closestPointDist < minDist)
                {
                    // Short lanes are skipped only when they would have been closer, so a longer
                    // lane farther away stays chosen.
                    if (!ignoreShort || lane.linearSpline.Length > 40)
                    {
                        minDist = closestPointDist;
                        closestLane = lanes[i];
                        laneDistance = dist;
                    }
                }
            }
        }
        if (checkEndConnections && closestLane.navigationConnections != null && closestLane.navigationConnections.Count == 0 && closestLane.parentRoadway != null && closestLane.parentRoadway.laneCount > 1 && closestLane.parentRoadway.bidirectional)
        {
            int otherIndex = closestLane.laneIndex == 0 ? 1 : 0;
            closestLane = closestLane.parentRoadway.lanes[otherIndex];
            laneDistance = closestLane.linearSpline.GetProjectionLaneDistance(position, 1f);
        }
        return closestLane;
    }
    /// <summary>
    /// Picks exactly as the overload without orientation does.
    /// </summary>
    public static MGAiLane GetClosestLaneByProjection(Vector3 position, Vector3 orientation, List<MGAiLane> lanes, out float laneDistance, bool checkEndConnections = true, bool ignoreShort = false)
    {
        float minDist = float.MaxValue;
        laneDistance = 0;
        MGAiLane closestLane = null;
        for (int i = 0; i < lanes.Count; i++)
        {
            MGAiLane lane = lanes[i];
            if (lane != null && lane.linearSpline != null)
            {
                float dist = lane.linearSpline.GetProjectionLaneDistance(position, 1f);
                Vector3 p = lane.linearSpline.InterpolateByDistance(dist);
                var closestPointDist = Vector3.Distance(position, p);
                if (closestPointDist < minDist)
                {
                    if (!ignoreShort || lane.linearSpline.Length > 40)
                    {
                        minDist = closestPointDist;
                        closestLane = lanes[i];
                        laneDistance = dist;
                    }
                }
            }
        }
        if (checkEndConnections && closestLane.navigationConnections != null && closestLane.navigationConnections.Count == 0 && closestLane.parentRoadway != null && closestLane.parentRoadway.laneCount > 1 && closestLane.parentRoadway.bidirectional)
        {
            int otherIndex = closestLane.laneIndex == 0 ? 1 : 0;
            closestLane = closestLane.parentRoadway.lanes[otherIndex];
            laneDistance = closestLane.linearSpline.GetProjectionLaneDistance(position, 1f);
        }
        return closestLane;
    }
    /// <summary>
    /// Speed limit at the vehicle's distance along mCurrentLane, scaled by unitFactor and rounded,
    /// so 13.9 times 3.6 gives 50.04 and returns 50; zero with no lane.
    /// </summary>
    public static int GetSpeedLimit(float unitFactor)
    {
        if (instance.mCurrentLane != null)
        {
            return Mathf.RoundToInt(instance.mCurrentLane.SpeedLimit(instance.mCurrentLaneDist) * unitFactor);
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Direction from the vehicle point to the next point toward the target; segments with a
    /// squared length of 0.9 or less keep the previous direction, which starts as zero.
    /// </summary>
    public static Vector3 GetDirectionToNextPoint()
    {
        if (instance.points != null && instance.points.Count >= 2)
        {
            Vector3 newDir = instance.points[instance.points.Count - 2] - instance.points[instance.points.Count - 1];
            if (newDir.sqrMagnitude > 0.9)
            {
                GPSDirection = newDir;
            }
            return GPSDirection;
        }
        else
        {
            return GPSDirection;
        }
    }
    private static Vector3 GPSDirection = Vector3.zero;

    /// <summary>
    /// Arrival radius for NavigationUpdate; inside it, the reroute for an off-route lane is
    /// skipped.
    /// </summary>
    public static float minDistToTarget = 10f;
    public class CityDistancePair
    {
        public CityObject city;
        public float distance;
    }
}
