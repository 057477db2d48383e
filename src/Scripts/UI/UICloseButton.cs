/*
 * Close quits the application; Unity ignores the call in the editor.
 */
using UnityEngine;

public class UICloseButton : MonoBehaviour {
	public void Close() {
		Application.Quit();
	}
}
