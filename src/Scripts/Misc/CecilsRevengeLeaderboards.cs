/*
 * Wraps Google Play Games through Unity's Social API. Initialize activates the platform once and
 * may sign in. ShowLeaderboard signs in on demand before opening the leaderboard UI. FinishGame
 * reports a score and dentist-count achievements, but only while signed in. A PlayerPrefs flag
 * under authenticateKey decides whether sign-in is tried at start. FinishGame compares against
 * CecilsRevengeProgress.highScore, so it must run before that record is updated, or a new best is
 * never reported.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames;

public class CecilsRevengeLeaderboards {
	public const string authenticateKey = "Authenticate";
	public const string leaderboardId = "LEADERBOARD_ID";
	public const string achievement1DentistId = "ACHIEVEMENT_1_DENTIST_ID";
	public const string achievement3DentistId = "ACHIEVEMENT_3_DENTIST_ID";
	public const string achievement5DentistId = "ACHIEVEMENT_5_DENTIST_ID";
	public const string achievement10DentistId = "ACHIEVEMENT_10_DENTIST_ID";
	public const string achievement15DentistId = "ACHIEVEMENT_15_DENTIST_ID";

	/// <summary>
	/// Guards against activating the platform and prompting sign-in more than once.
	/// </summary>
	protected static bool _initialized = false;
	
	public static void Initialize() {
		if (_initialized) {
			return;
		}
		_initialized = true;
		
		// The default of 1 makes a fresh install try to sign in; only a stored 0 skips it.
		var loginOnStart = PlayerPrefs.GetInt(authenticateKey, 1) == 1;
		
		// Activate the Google Play Games platform
		PlayGamesPlatform.Activate();

		if (loginOnStart) { //don't login for people who have logged out
			Social.Active.localUser.Authenticate((bool success) => {
				// handle success or failure
				if (!PlayerPrefs.HasKey(authenticateKey)) {
					// The flag is written only on the first attempt, so a failed first sign-in
					// stores 0 and later starts skip sign-in until ShowLeaderboard succeeds.
					PlayerPrefs.SetInt(authenticateKey, success ? 1 : 0);
				}
			});
		}
	}
	
	public static void ShowLeaderboard() {
		if (!Social.localUser.authenticated) {
			Social.localUser.Authenticate((bool success) => {
				// handle success or failure
				if (success) {
					// Storing 1 turns automatic sign-in back on for the next Initialize; on
					// failure the flag is unchanged and no UI opens.
					PlayerPrefs.SetInt(authenticateKey, 1);
					//now log in and show leaderboard
					Social.Active.ShowLeaderboardUI();
				}
			});
		}
		else {
			Social.Active.ShowLeaderboardUI();
		}
	}
	
	public static void FinishGame(int score, int dentists) {
		if (!Social.localUser.authenticated) {
			return;
		}
		
		if (score > CecilsRevengeProgress.highScore) {
			Social.ReportScore(score, leaderboardId, null);
		}
		
		// The thresholds are checked independently, so 10 dentists reports the 1, 3, 5 and 10
		// achievements as fully complete, and earlier ones are sent again every qualifying game.
		if (dentists >= 1) {
			Social.ReportProgress(achievement1DentistId, 100.0, null);
		}
		if (dentists >= 3) {
			Social.ReportProgress(achievement3DentistId, 100.0, null);
		}
		if (dentists >= 5) {
			Social.ReportProgress(achievement5DentistId, 100.0, null);
		}
		if (dentists >= 10) {
			Social.ReportProgress(achievement10DentistId, 100.0, null);
		}
		if (dentists >= 15) {
			Social.ReportProgress(achievement15DentistId, 100.0, null);
		}
	}
}
