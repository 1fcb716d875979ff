/*
 * When a collider tagged "Player" enters the trigger, shows a tutorial popup. It uses the assigned
 * data's id, or tutorialID when no data is assigned.
 */
using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
    [Tooltip("Optional. For better project navigation")]
    public TutorialData tutorialData;

    public readonly string PLAYER_TAG = "Player";

    [Tooltip("You can leave this empty if 'tutorialData' is not empty")]
    public string tutorialID = string.Empty;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag(PLAYER_TAG))
        {
            TutorialManager.ShowTutorialPopup(tutorialData != null ? tutorialData.id : tutorialID);
        }          
    }
}
