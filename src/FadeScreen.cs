/*
 * Fades a full-screen image: FadeOut raises its alpha to 1 to cover the screen, and FadeIn lowers
 * it to 0 and then hides it. At most one fade coroutine is tracked at a time. A request in the
 * opposite direction stops the running one, and the new fade resumes from the current alpha, while
 * currentStatus tracks the phase. Each call returns a Coroutine that callers can yield on, even
 * when nothing needs fading.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Jalnovio;

public class FadeScreen : Singleton<FadeScreen> {
	public enum FadeStatus {
		FadingIn,
		FadingOut,
		FadedIn,
		FadedOut
	}

	public Image screen;
	/// <summary>
	/// Starts as FadedIn to match the transparent, disabled image that Awake sets up.
	/// </summary>
	public FadeStatus currentStatus = FadeStatus.FadedIn;
	
	private Coroutine fadeCoroutine;
	private YieldInstruction waitForEndOfFrame;
	private bool setAsLastSibling = true;

	private void Awake() {
		waitForEndOfFrame = new WaitForEndOfFrame();

		if (screen == null) {
			screen = GetComponentInChildren<Image>();
		}
		screen.enabled = false;
		Color defaultColor = screen.color;
		defaultColor.a = 0;
		screen.color = defaultColor;
	}

	public Coroutine FadeOut(float time) {
		if (currentStatus == FadeStatus.FadedOut) {
			// A one-frame coroutine, so callers can yield on the result either way.
			return StartCoroutine(EmptyCoroutine());
		}

		if (currentStatus == FadeStatus.FadingIn && fadeCoroutine != null) {
			StopCoroutine(fadeCoroutine);
			fadeCoroutine = null;
		}

		// Still set when a fade-out is already running; that coroutine is returned and the new
		// time is ignored.
		if (fadeCoroutine == null) {
			setAsLastSibling = true;
			fadeCoroutine = StartCoroutine(FadeOutCor(time));
		}
		currentStatus = FadeStatus.FadingOut;
		
		return fadeCoroutine;
	}

	private IEnumerator FadeOutCor(float fadeTime) {
		screen.enabled = true;
		Color tmpColor = screen.color;
		// Resumes from the current alpha: alpha 0.4 with a 2-second fade starts the timer at 0.8,
		// leaving 1.2 seconds.
		float timer = tmpColor.a * fadeTime;

		while (timer < fadeTime) {
			SetAsLastSibling();
			// Caps a single step at the whole fade time.
			timer += Mathf.Min(Time.deltaTime, fadeTime);
			tmpColor.a = Mathf.Lerp(0.0f, 1.0f, timer/fadeTime);
			screen.color = tmpColor;
			yield return waitForEndOfFrame;
		}

		tmpColor.a = 1.0f;
		screen.color = tmpColor;
		yield return waitForEndOfFrame;

		fadeCoroutine = null;
		currentStatus = FadeStatus.FadedOut;
	}

	public Coroutine FadeIn(float time) {
		if (currentStatus == FadeStatus.FadedIn) {
			return StartCoroutine(EmptyCoroutine());
		}

		if (currentStatus == FadeStatus.FadingOut && fadeCoroutine != null) {
			StopCoroutine(fadeCoroutine);
			fadeCoroutine = null;
		}

		if (fadeCoroutine == null) {
			setAsLastSibling = true;
			fadeCoroutine = StartCoroutine(FadeInCor(time));
		}

		currentStatus = FadeStatus.FadingIn;

		return fadeCoroutine;
	}

	private IEnumerator FadeInCor(float fadeTime) {
		screen.enabled = true;
		Color tmpColor = screen.color;
		// Counts down from the current alpha: alpha 0.5 with a 1-second fade leaves half a second.
		float timer = tmpColor.a * fadeTime;

		while (timer > 0) {
			SetAsLastSibling();
			timer -= Mathf.Max(Time.deltaTime, 0);
			tmpColor.a = Mathf.Lerp(0.0f, 1.0f, timer/fadeTime);
			screen.color = tmpColor;
			yield return waitForEndOfFrame;
		}
		
		tmpColor.a = 0f;
		screen.color = tmpColor;
		yield return waitForEndOfFrame;

		fadeCoroutine = null;
		// The image is disabled only after the fade-in ends, so it stays drawn until fully
		// transparent.
		screen.enabled = false;
		currentStatus = FadeStatus.FadedIn;
	}

	private IEnumerator EmptyCoroutine() {
		yield return waitForEndOfFrame;
	}

	private void SetAsLastSibling() {
		if (setAsLastSibling) {
			transform.SetAsLastSibling();
			// Moved after the fade screen so a modal window still draws above the fade.
			if (ModalWindow.Instance != null) {
				ModalWindow.Instance.transform.SetAsLastSibling();
			}
		}
	}
}
