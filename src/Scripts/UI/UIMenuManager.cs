/*
 * Wires the UI panels to GameManager events. Play runs PreStartGame and shows the tutorial, and
 * finishing the tutorial starts the game and shows the HUD. Score and feast events update the HUD.
 * Game over waits two seconds, then plays a sound and swaps the HUD for the game-over panel. Retry
 * forwards to GameManager.Retry, and OnDestroy removes the subscriptions made in Start.
 */
using System.Collections;
using UnityEngine;

public class UIMenuManager : MonoBehaviour {
	public UIMenuManager instance { get; protected set; }
	public UIGameOver gameOver;
	public UIMainMenu mainMenu;
	public UIPregameTutorial pregameTutorial;
	public UIInGameHud inGameHud;
	public AudioSource gameOverAudio;
	
	protected void Awake() {
		if (instance != null) {
			Destroy(this);
			return;
		}
		instance = this;
	}
	
	protected void Start() {
		// Without a GameManager only the panel events are wired, and the handlers that call
		// GameManager.instance would then throw.
		if (GameManager.instance != null) {
			GameManager.instance.onScoreChanged += OnScoreChanged;
			GameManager.instance.onGameOver += OnGameOver;
			GameManager.instance.onPlayerBeginFeast += OnPlayerBeginFeast;
			GameManager.instance.onPlayerEndFeast += OnPlayerEndFeast;
		}
		
		gameOver.onRetry += OnRetry;
		mainMenu.onPlay += OnPlay;
		pregameTutorial.onTutorialComplete += OnTutorialComplete;
	}
	
	protected void OnDestroy() {
		if (instance != this) {
			return;
		}
		instance = null;
		
		if (GameManager.instance != null) {
			GameManager.instance.onScoreChanged -= OnScoreChanged;
			GameManager.instance.onGameOver -= OnGameOver;
			GameManager.instance.onPlayerBeginFeast -= OnPlayerBeginFeast;
			GameManager.instance.onPlayerEndFeast -= OnPlayerEndFeast;
		}
		
		gameOver.onRetry -= OnRetry;
		mainMenu.onPlay -= OnPlay;
		pregameTutorial.onTutorialComplete -= OnTutorialComplete;
	}
	
	protected void OnGameOver() {
		// The coroutine runs on this component, so disabling or destroying it during the delay
		// cancels the panel switch.
		StartCoroutine(DelayedGameOver());
	}
	
	protected void OnPlay() {
		GameManager.instance.PreStartGame();
		pregameTutorial.Show();
	}
	
	protected void OnTutorialComplete() {
		GameManager.instance.StartGame();
		inGameHud.Show();
	}
	
	protected void OnRetry() {
		GameManager.instance.Retry();
	}
	
	protected void OnScoreChanged() {
		inGameHud.UpdateScore();
	}
	
	protected void OnPlayerBeginFeast() {
		inGameHud.BeginFeast();
	}
	
	protected void OnPlayerEndFeast() {
		inGameHud.EndFeast();
	}
	
	protected IEnumerator DelayedGameOver() {
		// WaitForSeconds uses scaled time, so a zero timeScale holds the panel back until time
		// resumes.
		yield return new WaitForSeconds(2f);
		gameOverAudio.Play();
		inGameHud.Hide();
		gameOver.Show();
	}
}
