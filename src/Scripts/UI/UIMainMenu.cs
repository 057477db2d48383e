/*
 * Main menu panel. Play hides it and raises onPlay for the menu manager; Scores opens the
 * leaderboard, signing in first if needed.
 */
using System;
using UnityEngine;

public class UIMainMenu : MonoBehaviour {
	public event Action onPlay;
	public void Show() {
		gameObject.SetActive(true);
	}
	
	public void OnPlayClicked() {
		gameObject.SetActive(false);
		if (onPlay != null) {
			onPlay.Invoke();
		}
	}
	
	public void OnScoresClicked() {
		CecilsRevengeLeaderboards.ShowLeaderboard();
	}
}
