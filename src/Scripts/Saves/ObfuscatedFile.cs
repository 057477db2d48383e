using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Stores each int as two hashed entries whose XOR is the value, plus a salted hash of every value
/// that reads must match. Reads are cached per key.
/// </summary>
public class ObfuscatedFile : SaveFile {
	/// <summary>
	/// Written into the header on Save. The constructor skips it on load.
	/// </summary>
	public int versionNumber = 0;
	
	protected string _filePath;
	protected string _tempPath;
	protected bool _dirty;
	
	protected Dictionary<string,int> _loadedInts;
	protected Dictionary<string,long> _loadedLongs;
	protected Dictionary<string,string> _loadedStrings;
	protected Dictionary<string,int> _intValues;
	protected Dictionary<string,string> _stringValues;
	protected Dictionary<string,string> _hashValues;
	
	/// <summary>
	/// Splits a long into two ints so it fits the int table. i0 is the low half on little-endian
	/// platforms.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	private struct IntLongUnion {
		[FieldOffset(0)] public long l;
		[FieldOffset(0)] public int i0;
		[FieldOffset(4)] public int i1;
	}
	
	/// <summary>
	/// Reinterprets the same 32 bits without conversion. For example, uint 4294967295 is stored as
	/// int -1, and 1.0f as 1065353216.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	private struct IntUnion {
		[FieldOffset(0)] public int i;
		[FieldOffset(0)] public float f;
		[FieldOffset(0)] public uint u;
	}
	
	public ObfuscatedFile(string name) {
		_loadedInts = new Dictionary<string,int>();
		_loadedLongs = new Dictionary<string,long>();
		_loadedStrings = new Dictionary<string,string>();
		_filePath = UnityEngine.Application.persistentDataPath+"/"+HashUtils.GetHash(name)+".txt";
		// A separate temp path lets Save finish writing before the real file is replaced.
		_tempPath = UnityEngine.Application.persistentDataPath+"/"+HashUtils.GetHash(name+"_temp")+".txt";
		FileInfo file = new FileInfo(_filePath);
		// No file yet: start empty, and the first Save creates it.
		if (!file.Exists) {
			_intValues = new Dictionary<string,int>();
			_stringValues = new Dictionary<string,string>();
			_hashValues = new Dictionary<string, string>();
			return;
		}
		
		// Must mirror Save's layout: version int, ticks long, then three count-prefixed sections.
		// A truncated file or a duplicate key throws here.
		using (BinaryReader br = new BinaryReader(new FileStream(_filePath, FileMode.Open, FileAccess.Read))) {
			br.ReadInt32(); //version number
			br.ReadInt64(); //time of write
			int intCount = br.ReadInt32();
			_intValues = new Dictionary<string,int>(intCount);
			for (int i=0;i<intCount;i++) {
				_intValues.Add(br.ReadString(), br.ReadInt32());
			}
			int stringCount = br.ReadInt32();
			_stringValues = new Dictionary<string,string>(stringCount);
			for (int i=0;i<stringCount;i++) {
				_stringValues.Add(br.ReadString(), br.ReadString());
			}
			int hashCount = br.ReadInt32();
			_hashValues = new Dictionary<string,string>(hashCount);
			for (int i=0;i<hashCount;i++) {
				_hashValues.Add(br.ReadString(), br.ReadString());
			}
			br.Close();
		}
	}
	
	public override void Save() {
		// Only SetIntValue and SetStringValue set _dirty. Every public setter calls one of them,
		// which covers the hash change too.
		if (!_dirty) {
			return;
		}
		_dirty = false;
		
		//write to a temporary file before overriding the actual one to avoid losing all data if app crashes during write
		using (BinaryWriter br = new BinaryWriter(new FileStream(_tempPath, FileMode.Create, FileAccess.Write))) {
			br.Write(versionNumber);
			// Write time is stored but ignored when loading.
			br.Write(DateTime.UtcNow.Ticks);
			br.Write(_intValues.Count);
			foreach(KeyValuePair<string, int> kvp in _intValues) {
				br.Write(kvp.Key);
				br.Write(kvp.Value);
			}
			br.Write(_stringValues.Count);
			foreach(KeyValuePair<string, string> kvp in _stringValues) {
				br.Write(kvp.Key);
				br.Write(kvp.Value);
			}
			br.Write(_hashValues.Count);
			foreach (KeyValuePair<string, string> kvp in _hashValues) {
				br.Write(kvp.Key);
				br.Write(kvp.Value);
			}
			br.Close();
		}
		FileInfo file = new FileInfo(_tempPath);
		if (file.Exists) {
			//get rid of the old file, move the new one into place
			FileInfo oldFile = new FileInfo(_filePath);
			// FileInfo.MoveTo throws if the target exists, hence the delete first.
			if (oldFile.Exists) {
				oldFile.Delete();
			}
			file.MoveTo(_filePath);
		}
	}
	
	//attempt to load a value from the file, returning the supplied default if it couldn't be read
	public override string GetString(string key, string returnDefault = null) {
		if (_loadedStrings.ContainsKey(key)) {
			return _loadedStrings[key];
		}
		
		string value = GetStringValue(key, returnDefault);
		// A value equal to the default skips verification, so a stored value equal to it is
		// returned unchecked.
		if (value != returnDefault && !CheckHashValue(key, value)) { //the value itself passed, but not the hash verification
			value = returnDefault;
		}
		// Defaults are cached too. A later call with a different default still returns this first
		// result.
		_loadedStrings.Add(key, value);
		return value;
	}
	
	//write a value to the loaded data buffer - won't touch the loaded file until Save is called
	public override void SetString(string key, string val) {
		bool exists = _loadedStrings.ContainsKey(key);
		// The skip applies only once the key is cached. An uncached key is always written, even
		// when unchanged.
		if (exists && _loadedStrings[key] == val) {
			return; //no point in changing it, no matter how unique it is
		}
		SetStringValue(key, val);
		SetHashValue(key, val);
		if (exists) {
			_loadedStrings[key] = val;
		}
		else {
			_loadedStrings.Add(key, val);
		}
	}
	
	//attempt to load a value from the file, returning the supplied default if it couldn't be read
	public override int GetInt(string key, int returnDefault = 0) {
		if (_loadedInts.ContainsKey(key)) {
			return _loadedInts[key];
		}
		
		int value = GetIntValue(key, returnDefault);
		// The hash covers the decimal text, so SetInt must hash the same ToString form.
		if (value != returnDefault && !CheckHashValue(key, value.ToString())) { //the value itself passed, but not the hash verification
			value = returnDefault;
		}
		_loadedInts.Add(key, value);
		return value;
	}

	//write a value to the loaded data buffer - won't touch the loaded file until Save is called
	public override void SetInt(string key, int val) {
		bool exists = _loadedInts.ContainsKey(key);
		if (exists && _loadedInts[key] == val) {
			return; //no point in changing it, no matter how unique it is
		}
		SetIntValue(key, val);
		SetHashValue(key, val.ToString());
		if (exists) {
			_loadedInts[key] = val;
		}
		else {
			_loadedInts.Add(key, val);
		}
	}
	
	//attempt to load a value from the file, returning the supplied default if it couldn't be read
	public override long GetLong(string key, long returnDefault = 0L) {
		if (_loadedLongs.ContainsKey(key)) {
			return _loadedLongs[key];
		}
		
		// Seeding with the default means a missing half falls back to that half of the default. If
		// both halves are missing, the default comes back unchecked.
		IntLongUnion value = new IntLongUnion();
		value.l = returnDefault;
		value.i0 = GetIntValue(key+"_i0", value.i0);
		value.i1 = GetIntValue(key+"_i1", value.i1);
		if (value.l != returnDefault && !CheckHashValue(key, value.l.ToString())) { //the value itself passed, but not the hash verification
			value.l = returnDefault;
		}
		_loadedLongs.Add(key, value.l);
		return value.l;
	}
	
	//write a value to the loaded data buffer - won't touch the loaded file until Save is called
	public override void SetLong(string key, long val) {
		bool exists = _loadedLongs.ContainsKey(key);
		if (exists && _loadedLongs[key] == val) {
			return; //no point in changing it, no matter how unique it is
		}
		IntLongUnion value = new IntLongUnion();
		value.l = val;
		SetIntValue(key+"_i0", value.i0);
		SetIntValue(key+"_i1", value.i1);
		// The hash covers the whole long's text, not the two halves, to match GetLong.
		SetHashValue(key, val.ToString());
		if (exists) {
			_loadedLongs[key] = val;
		}
		else {
			_loadedLongs.Add(key, val);
		}
	}
	
	//just convert floats to ints using a union, and use the existing GetInt / SetInt methods
	public override float GetFloat(string key, float returnDefault = 0f) {
		IntUnion value = new IntUnion();
		value.f = returnDefault;
		// Float, uint, bool and int reads share one cache and storage per key, so reading a key as
		// another type reinterprets its bits.
		value.i = GetInt(key, value.i);
		return value.f;
	}
	
	//just convert floats to ints using a union, and use the existing GetInt / SetInt methods
	public override void SetFloat(string key, float val) {
		IntUnion value = new IntUnion();
		value.f = val;
		SetInt(key, value.i);
	}
	
	//just convert uints to ints using a union, and use the existing GetInt / SetInt methods
	public override uint GetUInt(string key, uint returnDefault = 0U) {
		IntUnion value = new IntUnion();
		value.u = returnDefault;
		value.i = GetInt(key, value.i);
		return value.u;
	}
	
	//just convert uints to ints using a union, and use the existing GetInt / SetInt methods
	public override void SetUInt(string key, uint val) {
		IntUnion value = new IntUnion();
		value.u = val;
		SetInt(key, value.i);
	}
	
	//in this game booleans are just integers to keep things simple
	public override bool GetBool(string key, bool returnDefault = false) {
		// Any stored int other than 1 reads as false.
		return GetInt(key, returnDefault ? 1 : 0) == 1;
	}
	
	//in this game booleans are just integers to keep things simple
	public override void SetBool(string key, bool val) {
		SetInt(key, val ? 1 : 0);
	}
	
	//load dates from longs using DateTime.Ticks
	public override DateTime GetDateTime(string key, DateTime returnDefault) {
		long value = GetLong(key, 0L);
		// Zero ticks means unset, so DateTime.MinValue cannot be stored and reads back as
		// returnDefault.
		if (value == 0L) {
			return returnDefault;
		}
		return new DateTime(value);
	}
	
	//save dates to longs using DateTime.Ticks
	public override void SetDateTime(string key, DateTime val) {
		SetLong(key, val.Ticks);
	}

	/// <summary>
	/// Both entries are required. A missing one gives the default, and key derivation must match
	/// SetIntValue.
	/// </summary>
	protected int GetIntValue(string key, int returnDefault) {
		string key1 = HashUtils.GetHash(key);
		if (!_intValues.ContainsKey(key1)) {
			return returnDefault;
		}
		string key2 = HashUtils.GetHash(key+"_zK");
		if (!_intValues.ContainsKey(key2)) {
			return returnDefault;
		}
		
		int value1 = _intValues[key1];
		int value2 = _intValues[key2];
		
		return value1 ^ value2;
	}
	
	protected void SetIntValue(string key, int val) {
		string key1 = HashUtils.GetHash(key);
		string key2 = HashUtils.GetHash(key+"_zK");
		
		// The max is exclusive, so the mask is 0 to 99999998, fresh on each write. For example,
		// val 5 with mask 3 stores 6 and 3, and 6^3 = 5.
		int random = UnityEngine.Random.Range(0, 99999999);
		int value = val ^ random;

		if (_intValues.ContainsKey(key1)) {
			_intValues[key1] = value;
		}
		else {
			_intValues.Add(key1, value);
		}
		
		if (_intValues.ContainsKey(key2)) {
			_intValues[key2] = random;
		}
		else {
			_intValues.Add(key2, random);
		}
		
		_dirty = true;
	}
	
	protected string GetStringValue(string key, string returnDefault) {
		string key1 = HashUtils.GetHash(key);
		if (!_stringValues.ContainsKey(key1)) {
			return returnDefault;
		}
		
		return _stringValues[key1];
	}
	
	/// <summary>
	/// Strings are kept as given under a hashed key. Only their hash is checked on read.
	/// </summary>
	protected void SetStringValue(string key, string val) {
		string key1 = HashUtils.GetHash(key);
		
		if (_stringValues.ContainsKey(key1)) {
			_stringValues[key1] = val;
		}
		else {
			_stringValues.Add(key1, val);
		}
		
		_dirty = true;
	}
	
	protected void SetHashValue(string key, string val) {
		string key1 = HashUtils.GetHash(key+"_deez");
		if (_hashValues.ContainsKey(key1)) {
			_hashValues[key1] = HashUtils.GetHash(val+"_hashington");
		}
		else {
			_hashValues.Add(key1, HashUtils.GetHash(val+"_hashington"));
		}
	}
	
	protected bool CheckHashValue(string key, string val) {
		string key1 = HashUtils.GetHash(key+"_deez");
		// A missing hash entry counts as failure, so the caller falls back to its default.
		if (!_hashValues.ContainsKey(key1)) {
			return false;
		}
		return HashUtils.GetHash(val+"_hashington") == _hashValues[key1];
	}
}
