/*
 * Plays a locomotive's engine, turbo, brake, ride, horn, coupling and door sounds, and sets their
 * volumes each frame from the throttle, the speed and the service brake. Start creates one
 * AudioSource per clip under the vehicle body and collects them in allAudioSources, which
 * AudioMaintain turns on or off as a group. Handlers subscribed in OnEnable play the one-shot
 * sounds and the horn fade, and track the fuel and pause states. Pause silences every source at
 * once, while unpausing waits 0.2 s in LatePause and stays silent while noFuel is set.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalnovio;

public class LocoSoundController: MonoBehaviour
{
	public AudioClip horn;
	public float hornVolume;
	private AudioSource hornSource;
	public AudioClip brake;
	public float brakeVolume;
	private AudioSource brakeSource;
	public AudioClip engine;
	public float engineVolume;
	private AudioSource engineSource;
	public AudioClip turbo;
	public float turboVolume;
	private AudioSource turboSource;
	public AudioClip attach;
	public float attachVolume;
	private AudioSource attachSource;
	public AudioClip ride;
	public float rideVolume;
	private AudioSource rideSource;
	public AudioClip doorsOpen;
	public float doorsOpenvolume;
	private AudioSource doorsOpenSource;
	public AudioClip doorsClose;
	public float doorsClosevolume;
	private AudioSource doorsCloseSource;

	/// <summary>
	/// Created in Start and filled by CreateAudioSource; it is null before Start, and AudioMaintain
	/// and Pause check for that.
	/// </summary>
	private List<AudioSource> allAudioSources;
	private LocoMultiple locoMultiple;
	private Transform body;
	private LocoEngineEffort locoEngineEffort;
	private TrainEngine trainEngine;
	private bool spawned;
	private bool noFuel;
	private float currentSpeed;
	private bool tempHornOn;
	private bool firstRun = true;

	/// <summary>
	/// Each handler added here is removed in OnDisable, so the static events keep no reference to a
	/// disabled controller.
	/// </summary>
	void OnEnable ()
	{
		HUDEvents.OnHornPlaySound += HornPlaySound;
		HUDEvents.OnHornStopSound += HornStopSound;
		TrainEvents.OnAttachTrainSound += AttachPlaySound;
		TrainEvents.OnDoorOpen += DoorsOpenSound;
		TrainEvents.OnDoorClose += DoorsCloseSound;

		TrainEvents.OnFuelEnd += FuelEnd;
		TrainEvents.OnRefuelTrain += RefuelTrain;
		PanelsManager.OnHidePanel += UnPause;
		GameEvents.OnGamePaused += Pause;
		GameEvents.OnGameUnpaused += UnPause;

		GameEvents.OnGameSceneLoaded += GameLoaded;
	}

	void OnDisable ()
	{
		HUDEvents.OnHornPlaySound -= HornPlaySound;
		HUDEvents.OnHornStopSound -= HornStopSound;
		TrainEvents.OnAttachTrainSound -= AttachPlaySound;
		TrainEvents.OnDoorOpen -= DoorsOpenSound;
		TrainEvents.OnDoorClose -= DoorsCloseSound;

		TrainEvents.OnFuelEnd -= FuelEnd;
		TrainEvents.OnRefuelTrain -= RefuelTrain;
		PanelsManager.OnHidePanel -= UnPause;
		GameEvents.OnGamePaused -= Pause;
		GameEvents.OnGameUnpaused -= UnPause;
		GameEvents.OnGameSceneLoaded -= GameLoaded;

	}

	void GameLoaded ()
	{
		AudioMaintain (true);
	}

	// Use this for initialization
	void Start ()
	{
		allAudioSources = new List<AudioSource> ();
		trainEngine = GetComponentInParent<TrainEngine> ();
		if (trainEngine == null) {
			// Only this component is destroyed, and disabled first, so Update never runs without
			// a TrainEngine.
			enabled = false;
			Destroy (this);
		} else {
			locoMultiple = GetComponent<LocoMultiple> ();
			body = GetComponent<RailVehicle> ().Body.transform;
			locoEngineEffort = GetComponent<LocoEngineEffort> ();
			// The last argument is the spatial blend. Horn, engine, turbo and attach are 3D (0.9
			// or 1), while ride, brake and doors are 2D (0). Only the engine starts playing here.
			hornSource = CreateAudioSource (horn, true, false, 0.9f, Vector3.zero);
			engineSource = CreateAudioSource (engine, true, true, 1, Vector3.zero);
			turboSource = CreateAudioSource (turbo, true, false, 1, Vector3.zero);
			rideSource = CreateAudioSource (ride, true, false, 0, Vector3.zero);
			brakeSource = CreateAudioSource (brake, true, false, 0, Vector3.zero);
			attachSource = CreateAudioSource (attach, false, false, 0.9f, Vector3.zero);
			doorsOpenSource = CreateAudioSource (doorsOpen, false, false, 0, Vector3.zero);
			doorsCloseSource = CreateAudioSource (doorsClose, false, false, 0, Vector3.zero);
			AudioMaintain (spawned);
		}
	}

	void FuelEnd ()
	{
		// These null checks cover the event arriving before Start has created the sources.
		if (engineSource != null)
			engineSource.Stop ();
		if (turboSource != null)
			turboSource.Stop ();
		noFuel = true;
	}

	void RefuelTrain ()
	{
		// Unlike FuelEnd this has no null check, so it assumes Start has already created the
		// sources. Sources left off by a pause while out of fuel are turned on again, unless the
		// game is still paused (LatePause does it then).
		if (!Singleton<GameController>.Instance.IsGamePaused ())
			AudioMaintain (true);
		engineSource.Play ();
		turboSource.Play ();
		noFuel = false;
	}

	/// <summary>
	/// Turns every created source on or off. Turning them on also calls Play on the engine source,
	/// because Update never starts the engine itself.
	/// </summary>
	void AudioMaintain (bool active)
	{
		if (allAudioSources == null)
			return;
		if (active) {
			for (int i = 0; i < allAudioSources.Count; i++) {
				allAudioSources [i].enabled = true;
			}
			engineSource.Play ();

		} else {
			for (int i = 0; i < allAudioSources.Count; i++) {
				allAudioSources [i].enabled = false;
			}
		}
	}

	private AudioSource CreateAudioSource (AudioClip clip, bool loop, bool playImmediately, float spatial, Vector3 position)
	{
		// Each source gets its own child object of the body, so it moves with the body.
		// AttachPlaySound later moves the attach object. Doppler is off, and any 3D blend gets a
		// minDistance of 10.
		GameObject audioGO = new GameObject ("audio");
		audioGO.transform.parent = body;
		audioGO.transform.localPosition = position;
		audioGO.transform.localRotation = Quaternion.identity;
		audioGO.AddComponent (typeof(AudioSource));
		AudioSource audio = audioGO.GetComponent<AudioSource> ();
		audio.clip = clip;
		audio.playOnAwake = false;
		audio.dopplerLevel = 0;
		audio.spatialBlend = spatial;
		if (spatial > 0) {
			audio.minDistance = 10;
		}
		if (loop) {
			audio.loop = true;
		} else {
			audio.loop = false;
		}
		if (playImmediately) {
			audio.Play ();
		}
		allAudioSources.Add (audio);
		return audio;
	}

	void Update ()
	{
		// Pitch rises with the throttle: a currentThrottleValue of 0.5 gives pitch 1.5. Volume
		// grows with how far the target throttle leads the current one, clamped to 0.2..1. For
		// example, new 0.8 and current 0.5 give 0.4 + 0.3 = 0.7 times the sound setting.
		engineSource.pitch = 1 + (locoEngineEffort.currentThrottleValue);
		engineSource.volume = GameSettings.GetInstance ().GetSoundValue () * (0.4F + Mathf.Clamp (locoEngineEffort.newThrottleValue - locoEngineEffort.currentThrottleValue, 0.2F, 1F));

		// The turbo uses the same throttle gap, tripled and capped at 0.8. A gap of 0.1 gives 0.3,
		// any gap above about 0.27 gives 0.8, and a zero or negative gap silences it. The enabled
		// check keeps a disabled source from being started.
		turboVolume = Mathf.Clamp ((locoEngineEffort.newThrottleValue - locoEngineEffort.currentThrottleValue) * 3, 0, 0.8F);
		if (turboVolume > 0 && !turboSource.isPlaying && turboSource.enabled) {
			turboSource.Play ();
		}
		if (turboVolume == 0 && turboSource.isPlaying) {
			turboSource.Stop ();
		}
		turboSource.volume = GameSettings.GetInstance ().GetSoundValue () * turboVolume;


		currentSpeed = Mathf.Abs (trainEngine.currentSpeed);
		if (currentSpeed == 0) {
			brakeVolume = 0;
		} else {
			// The brake sound fades in below speed 20, scaled by the brake state: speed 15 with
			// brake 0.5 gives 5/10 × 0.5 = 0.25. Below speed 10 with brake above 0.2, volume
			// follows speed alone (speed 4 gives 0.4), so it fades out as the train stops.
			brakeVolume = Mathf.Clamp (20 - currentSpeed, 0, 10) / 10 * trainEngine.ServiceBrakeState;
			if (currentSpeed <= 10 && trainEngine.ServiceBrakeState > 0.2f) {
				brakeVolume = currentSpeed / 10;
			}
		}
		if (brakeVolume > 0 && !brakeSource.isPlaying && brakeSource.enabled) {
			brakeSource.Play ();
		}
		if (brakeVolume == 0 && brakeSource.isPlaying) {
			brakeSource.Stop ();
		}
		brakeSource.volume = GameSettings.GetInstance ().GetSoundValue () * brakeVolume;


		if (currentSpeed > 0 && !rideSource.isPlaying && rideSource.enabled) {
			rideSource.Play ();
		}
		if (currentSpeed == 0 && rideSource.isPlaying) {
			rideSource.Stop ();
		}
		// Ride noise rises linearly and reaches full volume at speed 200; speed 50 gives 0.25.
		rideSource.volume = GameSettings.GetInstance ().GetSoundValue () * Mathf.Clamp (currentSpeed / 200, 0, 1);

		doorsOpenSource.volume = GameSettings.GetInstance ().GetSoundValue () * 1;
		doorsCloseSource.volume = GameSettings.GetInstance ().GetSoundValue () * 1;
	}

	private float hornCurentVolume = 1;

	void HornPlaySound ()
	{
		// Ends any running horn fade so it can't stop the restarted horn. StopAllCoroutines ends
		// every coroutine on this component, and here that is only the fade.
		StopAllCoroutines ();
		hornCurentVolume = 1;
		hornSource.volume = GameSettings.GetInstance ().GetSoundValue () * 1;
		hornSource.Play ();
	}

	void HornStopSound ()
	{
		if (hornSource != null) {
			StopAllCoroutines ();
			StartCoroutine (HornStopSoundCoroutine ());
		}
	}

	void AttachPlaySound (GameObject sourceGO)
	{
		attachSource.gameObject.transform.position = sourceGO.transform.position;
		attachSource.Play ();
	}

	void DoorsOpenSound (bool left, bool right)
	{
		doorsOpenSource.Play ();
	}

	void DoorsCloseSound (bool left, bool right)
	{
		doorsCloseSource.Play ();
	}

	private System.Collections.IEnumerator HornStopSoundCoroutine ()
	{
		// Lowers the horn by 0.04 per frame starting from 1, so the fade lasts about 25 frames at
		// any frame rate, and then stops the clip.
		while (hornCurentVolume >= 0) {
			hornSource.volume = GameSettings.GetInstance ().GetSoundValue () * hornCurentVolume;
			hornCurentVolume -= 0.04f;
			yield return null;
		}
		hornSource.Stop ();
	}

	void Pause ()
	{
		// Cancels a LatePause queued by an earlier unpause, so it can't turn the sources back on
		// during this pause.
		CancelInvoke ();
		AudioMaintain (false);
		if (allAudioSources == null)
			return;
		foreach (var source in allAudioSources) {
			source.Pause ();
		}
	}

	void UnPause ()
	{
		// Both the game unpausing and a panel being hidden land here.
		Invoke ("LatePause", 0.2f);
	}

	void LatePause ()
	{
		// While out of fuel, the sources stay off until RefuelTrain turns them on.
		if (!noFuel)
			AudioMaintain (true);
	}
}
