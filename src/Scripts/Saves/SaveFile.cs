using System;

public abstract class SaveFile {
	public abstract void Save ();
	
	//automatically obfuscate and verify reads and writes
	public abstract string GetString(string key, string returnDefault = null);
	public abstract void SetString(string key, string val);
	public abstract int GetInt(string key, int returnDefault = 0);
	public abstract void SetInt(string key, int val);
	public abstract long GetLong(string key, long returnDefault = 0L);
	public abstract void SetLong(string key, long val);
	public abstract float GetFloat(string key, float returnDefault = 0f);
	public abstract void SetFloat(string key, float val);
	public abstract uint GetUInt(string key, uint returnDefault = 0U);
	public abstract void SetUInt(string key, uint val);
	public abstract bool GetBool(string key, bool returnDefault = false);
	public abstract void SetBool(string key, bool val);
	/// <summary>
	/// DateTime has no compile-time constant, so callers must pass the default explicitly.
	/// </summary>
	public abstract DateTime GetDateTime(string key, DateTime returnDefault);
	public abstract void SetDateTime(string key, DateTime val);
}
