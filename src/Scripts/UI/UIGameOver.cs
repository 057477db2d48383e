/*
 * Game-over panel. Show fills in the current and best scores and appears. Retry hides it and
 * raises onRetry, and Scores opens the leaderboard.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIGameOver : MonoBehaviour {
	public event Action onRetry;
	
	public Text score;
	public Text highScore;
	
	public void Show() {
		score.text = GameManager.instance.playerScore.ToString();
		// This shows this game's score as the best only if the progress record was updated before
		// Show.
		highScore.text = CecilsRevengeProgress.highScore.ToString();
		gameObject.SetActive(true);
	}
	
	public void OnRetryClicked() {
		gameObject.SetActive(false);
		if (onRetry != null) {
			onRetry.Invoke();
		}
	}
	
	public void OnScoresClicked() {
		CecilsRevengeLeaderboards.ShowLeaderboard();
	}
}
