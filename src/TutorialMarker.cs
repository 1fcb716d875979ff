/*
 * Shows this marker's arrows only while its own tutorial step is displayed. Each display event for
 * that step borrows pooled arrows for any empty entries. Update then places each held arrow at its
 * target every frame. A display event for any other step returns the arrows to the pool and clears
 * their slots.
 */
using UnityEngine;

public class TutorialMarker : MonoBehaviour
{
    [System.Serializable]
    public class ArrowData
    {
        public GameObject targetToFollow;
        public Vector3 targetPosition;
        public Vector3 targetRotation;
        public Vector3 targetPositionOffset;
        public GameObject arrow;
    }
    public TutorialData tutorialStep;

    public ArrowData[] arrows;

    private void OnEnable()
    {
        GameEvents.OnDisplayTutorial += DisplayTutorial;
    }

    private void OnDisable()
    {
        // Unsubscribing here keeps the static event from calling into a disabled or destroyed
        // marker.
        GameEvents.OnDisplayTutorial -= DisplayTutorial;
    }

    void DisplayTutorial(TutorialData data)
    {
        if(data == tutorialStep)
        {
            for(int i = 0; i < arrows.Length; i++)
            {
                // An arrow already held here is kept when the same step is displayed twice.
                if(arrows[i].arrow == null) arrows[i].arrow = TutorialMarkerManager.Instance.GetArrow();
            }

            SetArrowPosition();
        }
        else
        {
            for(int i = 0; i < arrows.Length; i++)
            {
                if(arrows[i].arrow != null)
                {
                    TutorialMarkerManager.Instance.ReturnArrow(arrows[i].arrow);
                    // Clearing the slot lets the next matching display fetch an arrow again, and
                    // stops SetArrowPosition from moving an arrow the pool now holds.
                    arrows[i].arrow = null;
                }
            }
        }
    }

    public void SetArrowPosition()
    {
        for(int i = 0; i < arrows.Length; i++)
        {
            if(arrows[i] != null && arrows[i].arrow != null){
                if(arrows[i].targetToFollow != null){
                    // A follow target overwrites the stored position every call; a target at
                    // (1,0,2) with offset (0,2,0) puts the arrow at (1,2,2). Without a target,
                    // targetPosition is used as set.
                    arrows[i].targetPosition = arrows[i].targetToFollow.transform.position + arrows[i].targetPositionOffset;
                }

                arrows[i].arrow.transform.position = arrows[i].targetPosition;
                // targetRotation holds Euler angles in degrees.
                arrows[i].arrow.transform.rotation = Quaternion.Euler(arrows[i].targetRotation);
            }
        }
    }

    void Update()
    {
        // Runs every frame so arrows track moving targets; entries with no arrow are skipped.
        SetArrowPosition();
    }
}
