/*
 * Lets the player pick a vehicle index in the current train squad with a slider, split the squad
 * at that index, and slide the panel in or out with a toggle. Spawn, attach and detach events, the
 * detach button and switching the panel on all lead to Init. Init sizes the slider to the squad's
 * vehicle count, polling until a squad exists if none is set yet. The slider callback sets
 * splitIndex and the detach button uses it.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;

public class DetachPanelUI : MonoBehaviour {
	public RectTransform rectTransform;
	public Button DetachButton;
	public Toggle OnOffSwitch;
	public Slider SelectorSlider;

	/// <summary>
	/// Vehicle index chosen by the slider; it stays 0 until the slider first changes.
	/// </summary>
	private int splitIndex;

	void OnEnable() {
		TrainEvents.OnPlayerTrainSpawn += TrainSpawn;
		TrainEvents.OnAttachPlayerTrain += TrainAttachDetach;
		TrainEvents.OnDetachPlayerTrain += TrainAttachDetach;

		TrainEvents.OnAttachPlayerTrain += OnSquadAttach;
		TrainEvents.OnDetachPlayerTrain += OnSquadDetach;
	}

	void OnDisable() {
		TrainEvents.OnPlayerTrainSpawn -= TrainSpawn;
		TrainEvents.OnAttachPlayerTrain -= TrainAttachDetach;
		TrainEvents.OnDetachPlayerTrain -= TrainAttachDetach;

		TrainEvents.OnAttachPlayerTrain -= OnSquadAttach;
		TrainEvents.OnDetachPlayerTrain -= OnSquadDetach;
	}

	private void TrainSpawn(TrainSquad trainSquad) {
		Init();
	}

	public void TrainAttachDetach(TrainSquad playerSquad, TrainSquad secondSquad) {
		Init();
	}

	void AddListeners() {
		DetachButton.onClick.AddListener(DetachF);
		OnOffSwitch.onValueChanged.AddListener(OnOffF);
		SelectorSlider.onValueChanged.AddListener(SelectorChanged);
	}

	void DetachF() {
		Singleton<GameController>.Instance.CurrentTrainSquad.SplitSquad(splitIndex);
		Init();
	}

	void OnOffF(bool isOn) {
		if(isOn) { //panel enabled
			rectTransform.anchoredPosition = new Vector2(0,0);
			Init();
		} else {
			// The off position shifts the panel left by its own width less 30, so a 300-wide panel
			// moves to x = -270 and a 30-unit strip stays on screen.
			rectTransform.anchoredPosition = new Vector2(-rectTransform.sizeDelta.x + 30, 0);
		}
	}

	void SelectorChanged(float value) {
		// The float-to-int cast truncates, so 2.0 becomes index 2; InitSlider caps the slider at
		// Count - 1, the last vehicle index.
		splitIndex = (int)value;
		TrainSplitSign.Instance.SetWaggon(Singleton<GameController>.Instance.CurrentTrainSquad.vechicles[splitIndex]);
	}

	void Start() {
		AddListeners();
		Init();
		// Applies the toggle's current state so the panel starts in or out without waiting for a
		// change.
		OnOffF(OnOffSwitch.isOn);
	}

	void Init() {
		if (Singleton<GameController>.Instance.CurrentTrainSquad == null) {
			// Stopping first keeps repeated Init calls from running several polling loops at once.
			StopAllCoroutines();
			StartCoroutine(WaitingForSquadCoroutine());
		} else {
			InitSlider();
		}
	}

	System.Collections.IEnumerator WaitingForSquadCoroutine() {
		while(Singleton<GameController>.Instance.CurrentTrainSquad == null) {
			yield return new WaitForSeconds(0.1f);
		}
		InitSlider();
	}

	void OnSquadAttach(TrainSquad playerSquad, TrainSquad secondSquad) {
		InitSlider();
	}

	void OnSquadDetach(TrainSquad playerSquad, TrainSquad secondSquad) {
		InitSlider();
	}

	void InitSlider() {
		// A squad of 4 vehicles gives a maximum of 3.
		SelectorSlider.maxValue = Singleton<GameController>.Instance.CurrentTrainSquad.vechicles.Count - 1;
	}
}
