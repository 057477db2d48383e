/*
 * Tutorial panel shown before play. It hides after two seconds or at the first mouse press, then
 * raises onTutorialComplete, which starts the game.
 */
using System;
using System.Collections;
using UnityEngine;

public class UIPregameTutorial : MonoBehaviour {
	public event Action onTutorialComplete;
	
	public void Show() {
		gameObject.SetActive(true);
		StartCoroutine(DelayedHide());
	}
	
	protected IEnumerator DelayedHide() {
		float t = 0f;
		while (t < 2f) {
			if (Input.GetMouseButtonDown(0)) {
				break;
			}
			t += Time.deltaTime;
			// Yielding null waits one frame, so the press is checked once per frame and t adds up
			// that frame's scaled time.
			yield return null;
		}
		gameObject.SetActive(false);
		if (onTutorialComplete != null) {
			onTutorialComplete.Invoke();
		}
	}
}
