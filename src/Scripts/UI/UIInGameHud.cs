/*
 * Shows or hides the in-game HUD panel, copies GameManager's score into its text, and turns the
 * feast prompt on and off.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInGameHud : MonoBehaviour {
	public Text score;
	public GameObject feastPrompt;
	
	public void Show() {
		gameObject.SetActive(true);
	}
	
	public void Hide() {
		gameObject.SetActive(false);
	}
	
	public void UpdateScore() {
		score.text = GameManager.instance.playerScore.ToString();
	}
	
	public void BeginFeast() {
		feastPrompt.SetActive(true);
	}
	
	public void EndFeast() {
		feastPrompt.SetActive(false);
	}
}
