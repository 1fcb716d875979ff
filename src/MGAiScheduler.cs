/*
 * Drives the AI on two threads. A background thread steps every registered car and lane about
 * every 20 ms with a measured wall-clock delta. Unity's Update and FixedUpdate run the cars'
 * main-thread hooks and the crossings' updates. Cars, lanes and crossings register through static
 * methods on the single instance; the first scheduler to wake becomes that instance and later ones
 * destroy their own GameObject. Car and lane lists are locked while the background thread walks
 * them, and Update restarts that thread whenever it has ended.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using System;


public class MGAiScheduler : MonoBehaviour
{
    private Thread mAiThread;
    private static MGAiScheduler instance = null;
    public int debugCarCount;
    private List<MGAiCar> mCars = new List<MGAiCar>();
    private List<MGAiLane> mAiLanes = new List<MGAiLane>();
    private List<MGAiCrossing> mAiCrossroads = new List<MGAiCrossing>();
    private DateTime mPreviousTimestamp;
    /// <summary>
    /// Pause between background passes in seconds, 20 ms once converted for Thread.Sleep; deltaTime
    /// starts at the same value for the first pass.
    /// </summary>
    private float sleepTime = 0.02f;
    private float deltaTime = 0.02f;
    public int maxMainThreadUpdatesPerFrame = 10;
    private float time;
    private int index;
    /// <summary>
    /// volatile so the background loop sees the flag OnDestroy sets from the main thread.
    /// </summary>
    private volatile bool mStopped;

	void Awake ()
    {
        if (instance == null)
        {
            instance = this;
            mAiThread = new Thread(AiUpdate);
            // A background thread never keeps the process alive.
            mAiThread.IsBackground = true;
            mAiThread.Start();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Registrations made while no instance exists are dropped, not queued; the lock makes the call
    /// wait while a background pass walks the cars.
    /// </summary>
    public static void LogAiCar(MGAiCar aiCar)
    {
        if (instance == null)
        {
            return;
        }
        lock (instance.mCars)
        {
            instance.mCars.Add(aiCar);
            instance.debugCarCount = instance.mCars.Count;
        }
    }

    public static void LogOutAiCar(MGAiCar aiCar)
    {
        if (instance == null)
        {
            return;
        }

        lock (instance.mCars)
        {
            instance.mCars.Remove(aiCar);
            instance.debugCarCount = instance.mCars.Count;
        }
    }

    public static void LogAiLane(MGAiLane lane)
    {
        if (instance == null)
        {
            return;
        }
   
        lock (instance.mAiLanes)
        {
            instance.mAiLanes.Add(lane);
        }
    }

    public static void LogOutAiLane(MGAiLane lane)
    {
        if (instance == null)
        {
            return;
        }

        lock (instance.mAiLanes)
        {
            instance.mAiLanes.Remove(lane);
        }
    }

    /// <summary>
    /// Ignores a crossing already listed; no lock is taken, and this list is read only by Update.
    /// </summary>
    public static void LogAiCrossroad(MGAiCrossing cross)
    {
        if (instance == null)
        {
            return;
        }
        if (!instance.mAiCrossroads.Contains(cross))
        {
            instance.mAiCrossroads.Add(cross);
        }
    }

    public static void LogOutAiCrossroad(MGAiCrossing cross)
    {
        if (instance == null)
        {
            return;
        }
        instance.mAiCrossroads.Remove(cross);
    }

    private void AiUpdate()
    {
        bool hasPreviousTimestamp = false;
        // The loop ends once this scheduler is destroyed (OnDestroy, or an engine reset that
        // drops every object). An exception ends the thread, as in Unity, and Update restarts it.
        try
        {
        while (!mStopped && this != null)
        {
            DateTime currentTimestamp = DateTime.Now;
            if (hasPreviousTimestamp)
            {
                // Wall-clock time since the previous pass, e.g. 20 ms of sleep plus 3 ms of work
                // give 0.023.
                this.deltaTime = (float)(currentTimestamp - mPreviousTimestamp).TotalSeconds;
            }
            else
            {
                hasPreviousTimestamp = true;
            }

            mPreviousTimestamp = currentTimestamp;

			lock (instance.mCars)
			{
				for (int i = 0; i < instance.mCars.Count; i++)
				{
					instance.mCars[i].AiUpdate(this.deltaTime);
				}
			}

            lock (instance.mAiLanes)
            {
                for (int i = 0; i < instance.mAiLanes.Count; i++)
                {
                    instance.mAiLanes[i].ManagedUpdate(this.deltaTime);
                }
            }

            // The sleep does not subtract work time, so each pass takes 20 ms plus the time spent
            // updating.
            Thread.Sleep((int)(1000 * sleepTime));
        }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Runs on the main thread each frame: car main-thread hooks first, then a restart of the
    /// background thread if it has ended, then crossing updates.
    /// </summary>
    void Update()
    {
        time = UnityEngine.Time.time;

        for (int i = 0; i < instance.mCars.Count; i++)
        {
			instance.mCars[i].MainThreadUpdate();
		}

		if(!mAiThread.IsAlive)
		{
			mAiThread = new Thread(AiUpdate);
			mAiThread.IsBackground = true;
			mAiThread.Start();
		}

        for (int i = 0; i < instance.mAiCrossroads.Count; i++)
        {
            instance.mAiCrossroads[i].ManagedUpdate();
        }
    }

    void FixedUpdate()
    {
        time = UnityEngine.Time.time;
        for (int i = 0; i < instance.mCars.Count; i++)
        {
            instance.mCars[i].MainThreadFixedUpdate();
        }
    }

    /// <summary>
    /// Returns the Time.time snapshot taken in the last Update or FixedUpdate, so code on the
    /// background thread can read a time without calling Unity's API; needs an instance.
    /// </summary>
    public static float GetTime()
    {
        return instance.time;
    }

    void OnDestroy()
    {
        if ((mAiThread != null)&& (mAiThread.IsAlive))
        {
            // The thread must be stopped before the lists are cleared and instance is set to null,
            // because the loop reads instance. It ends at its next pass (Thread.Abort is not
            // available on .NET).
            mStopped = true;
            // Join blocks the main thread until the current pass finishes, which can take up to
            // one sleep interval plus work.
            mAiThread.Join();
        }
        mAiLanes.Clear();
        mAiCrossroads.Clear();
        mCars.Clear();
        // A duplicate destroyed by Awake leaves the running instance in place.
        if (instance == this)
        {
            instance = null;
        }
    }
}
