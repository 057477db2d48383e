public class CecilsRevengeProgress {
	public const string saveFileName = "MonsterCamp";
	public const string highScoreKey = "HighScore";
	
	protected static ObfuscatedFile _saveFile;
	protected static bool _initialized = false;
	
	public static int highScore {
		get;
		protected set;
	}
	
	public static void Initialize() {
		if (_initialized) {
			return;
		}
		_initialized = true;
		
		_saveFile = new ObfuscatedFile(saveFileName);
		
		highScore = _saveFile.GetInt(highScoreKey, 0);
	}
	
	public static void FinishGame(int score) {
		// Ties and lower scores neither change nor save anything.
		if (highScore >= score) {
			return;
		}
		highScore = score;
		
		_saveFile.SetInt(highScoreKey, highScore);
		_saveFile.Save();
	}
}
