/*
 * Holds one required-wagon row's count text, wagon image and animator.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalnovio;
using UnityEngine.EventSystems;

public class RequiredWagonItem : MonoBehaviour {
    public Text wagonsCountValueUI;
    public Image wagonImage;
    public Animator wagonAnimator;
}
