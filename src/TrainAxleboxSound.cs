/*
 * Removes itself when no AudioManager instance exists, and otherwise listens for the player-train
 * attach event while enabled. Start, Update and the attach handler have empty bodies, and Init
 * only calls Start. CreateAudioSource is the one member that builds anything: a positional
 * one-shot source for an axle.
 */
using UnityEngine;

public class TrainAxleboxSound : MonoBehaviour {
    private RailwayLaneController rlc;
    private TrainAxleboxPseudoPhysic axlebox;
    public float[] wheelsOffsets;
    public int[] rail;
    public float[] railPos;
    public TrainEngine trainEngine;
    
    private AudioClip[] railClips;
    private AudioSource[] axleSource;
    private float maxRailLength = 70;
    private float minRailLength = 10;
    private float railLength = 70;

    private void OnEnable() {
        if (AudioManager.instance == null) {
            // Destroy is deferred to the end of the frame, so the subscription below still runs;
            // OnDisable removes it when the component goes.
            Destroy(this);
        }
        TrainEvents.OnAttachPlayerTrain += AttachTrain;
    }

    private void OnDisable() {
        TrainEvents.OnAttachPlayerTrain -= AttachTrain;
    }

    private void AttachTrain(TrainSquad first, TrainSquad second) {
    }

    private void Init() {
        Start();
    }

    private void Start() {
    }

    private void Update() {
    }

    /// <summary>
    /// The source object becomes a sibling of the axle, under the axle's parent, placed at the
    /// axle's world position; railClips must hold at least one clip.
    /// </summary>
    private AudioSource CreateAudioSource(Transform axleTransform) {
        var audioSourceObject = new GameObject("railAudio");
        audioSourceObject.transform.parent = axleTransform.parent;
        audioSourceObject.transform.position = axleTransform.position;
        audioSourceObject.transform.localRotation = Quaternion.identity;

        var audioSource = (AudioSource) audioSourceObject.AddComponent(typeof(AudioSource));
        audioSource.clip = railClips[0];
        audioSource.playOnAwake = false;
        audioSource.dopplerLevel = 0.0f;
        // Fully 3D with no Doppler shift, audible between 5 and 40 units, and not looping.
        audioSource.spatialBlend = 1.0f;
        audioSource.minDistance = 5;
        audioSource.maxDistance = 40;
        audioSource.loop = false;
        return audioSourceObject.GetComponent<AudioSource>();
    }
}
