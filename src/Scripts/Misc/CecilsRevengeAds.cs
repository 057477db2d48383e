/*
 * Starts the ad service once, however often Initialize is called, and shows an ad each time
 * OnFinishGame is called.
 */
using UnityEngine.Advertisements;

public class CecilsRevengeAds {
	public const string gameId = "GAME_ID";
	
	protected static bool _initialized = false;
	
	public static void Initialize() {
		if (_initialized) {
			return;
		}
		_initialized = true;
		
		Advertisement.Initialize(gameId);
	}
	
	public static void OnFinishGame() {
		Advertisement.Show();
	}
}
