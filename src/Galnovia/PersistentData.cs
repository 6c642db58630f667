/*
 *	class to store and retrieve in persistent memory all the data this game needs
 *	in persistent memory.
 *
 *	All the data in persistent memory (also known as PlayerPrefs in Unity) must have
 *	a unique key to identify where the data is stored.
 *
 *	The PersistentData class wraps Unity's PlayerPrefs class to generate some kind of "obfuscation"
 *	in the generation of the keys that are actually saved in playerprefs.
 *
 *	- The user of this class should use the same parameters that were passed to the Get/Set method
 *		to now if a key exists or if its use is encrypted or not.
 ****************************************************************************************/


using System.Collections.Generic;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;


namespace Galnovia
{
	public static class PersistentData
	{
		//--------------------------------------------------------------------------------------------
		const int DEFAULT_INT = 0;
		const float DEFAULT_FLOAT = 0f;
		const string DEFAULT_STRING = "";
		const bool DEFAULT_BOOL = false;
		const long DEFAULT_LONG = 0L;

		/// <summary>
		/// Must equal the length of both character arrays below. The escape helpers index both
		/// arrays up to this count.
		/// </summary>
		const int NUM_FORBIDDEN_CHARS = 6;

		static readonly string[] FORBIDDEN_CHARS					= { "/",	".",	"#",	"$",	"[",	"]"		};
		static readonly string[] CHARS_TO_REPLACE_FORBIDDEN	= { "%_s",	"%_d",	"%_h",	"%_m",	"%_lb",	"%_rb"	};

		static float _lastChangeTime = -1;

		static List<string> _keysNeverSaved = new List<string>();

		//--------------------------------------------------------------------------------------------

		public const int MAX_KEY_LENGTH = 40;
		public const float MIN_READ_WRITE_INTERVAL = 0.04f;

		public enum StartTrackMode
		{
			encrypted = 0,
			notEncrypted,
			dont
		}

		//- data to guarantee integrity and (optional faster access to the data)
		static string _fullKey;
		/// <summary>
		/// These are the registry's own arrays, not copies. Entries past the registry's key count
		/// are unused padding, and removals can reorder entries.
		/// </summary>
		static string[] _allKeys;											//	where we store all the keys we use
		static VarType[] _allTypes;											// types of all the saved data
		static bool[] _allEncryptedFlags;										// info about which values are stored encrypted
		static Dictionary<string, object> _wholeSavedData;	// here we save all the data our game uses for local data iteration


		//- DEBUG data
		static bool _cacheAllData = false;
		static Dictionary<string, object> _cachedData;

		public static bool CacheAllData
		{
			get { return _cacheAllData; }
			set { _cacheAllData = value; }
		}

		//------------------------------------------------------------------------------
		/// <summary>
		/// this call MUST happen before any other call to PersistentData methods.
		/// This function initializes the AllKeysData class which contains a list of all the
		/// data this game stores in persistent memory (with their type and if they are encrypted or not).
		/// </summary>
		public static void Initialize()
		{
			AllKeysData.Initialize();
		}

		//--------------------------------------------------------------------------
		// Get / Set data methods for different types
		// strings cannot contain any of these chars: / . # $ [ ] 

		public static string GetString(string key, string defaultValue = DEFAULT_STRING, StartTrackMode startTrackAs = StartTrackMode.encrypted)
		{
			// A tracked key is read from whichever store its registered postfix names, and
			// startTrackAs is ignored. Only an untracked key is probed in both stores, and it may
			// be migrated between them.
			_fullKey = AllKeysData.GetFullKeyFor(key);
			if (!string.IsNullOrEmpty(_fullKey))
			{
				// we already have the data
				if (AllKeysData.IsFullKeyEncrypted(_fullKey))
					return ObscuredPrefs.GetString(key, defaultValue);
				return UnityEngine.PlayerPrefs.GetString(key, defaultValue);
			}
			else if (_keysNeverSaved.Contains(key))
				return defaultValue;

			string data = defaultValue;
			if (ObscuredPrefs.HasKey(key))
			{
				data = ObscuredPrefs.GetString(key);
				// Migration order: read the value, delete it from the old store, write it to the
				// new one, then register it, so the registry never points at an empty store.
				if (startTrackAs == StartTrackMode.notEncrypted)
				{
					ObscuredPrefs.DeleteKey(key);
					UnityEngine.PlayerPrefs.SetString(key, data);
					AllKeysData.AddKey(key, VarType.stringType, false);
				}
				else
					AllKeysData.AddKey(key, VarType.stringType, true);
			}
			else if (UnityEngine.PlayerPrefs.HasKey(key))
			{
				data = UnityEngine.PlayerPrefs.GetString(key);
				if (startTrackAs == StartTrackMode.encrypted)
				{
					UnityEngine.PlayerPrefs.DeleteKey(key);
					ObscuredPrefs.SetString(key, data);
					AllKeysData.AddKey(key, VarType.stringType, true);
				}
				else
					AllKeysData.AddKey(key, VarType.stringType, false);
			}
			else
				_keysNeverSaved.Add(key);
			return data;
		}


		public static void SetString(string key, string value, bool encrypt = true)
		{
			// The key is registered before the value is written, so the registry can list a key
			// whose write has not happened yet. A key already registered under a different type or
			// encryption gets a second full key with the same base key.
			_fullKey = AllKeysData.AddKey(key, VarType.stringType, encrypt);
			if (encrypt)
			{
				ObscuredPrefs.SetString(key, value);
			}
			else
				UnityEngine.PlayerPrefs.SetString(key, value);

			if (_cacheAllData)
				SaveToCache(_fullKey, value);
			_lastChangeTime = Time.realtimeSinceStartup;
			DDebug.LogError("--------------- data change registered for key: " + key, LogTags.defaultTag);
		}


		public static float GetFloat(string key, float defaultValue = DEFAULT_FLOAT, StartTrackMode startTrackAs = StartTrackMode.encrypted)
		{
			_fullKey = AllKeysData.GetFullKeyFor(key);
			if (!string.IsNullOrEmpty(_fullKey))
			{
				// we already have the data
				if (AllKeysData.IsFullKeyEncrypted(_fullKey))
					return ObscuredPrefs.GetFloat(key, defaultValue);
				return UnityEngine.PlayerPrefs.GetFloat(key, defaultValue);
			}
			else if (_keysNeverSaved.Contains(key))
				return defaultValue;

			float data = defaultValue;
			if (ObscuredPrefs.HasKey(key))
			{
				data = ObscuredPrefs.GetFloat(key);
				if (startTrackAs == StartTrackMode.notEncrypted)
				{
					ObscuredPrefs.DeleteKey(key);
					UnityEngine.PlayerPrefs.SetFloat(key, data);
					AllKeysData.AddKey(key, VarType.floatType, false);
				}
				else
					AllKeysData.AddKey(key, VarType.floatType, true);
			}
			else if (UnityEngine.PlayerPrefs.HasKey(key))
			{
				data = UnityEngine.PlayerPrefs.GetFloat(key);
				if (startTrackAs == StartTrackMode.encrypted)
				{
					UnityEngine.PlayerPrefs.DeleteKey(key);
					ObscuredPrefs.SetFloat(key, data);
					AllKeysData.AddKey(key, VarType.floatType, true);
				}
				else
					AllKeysData.AddKey(key, VarType.floatType, false);
			}
			else
				_keysNeverSaved.Add(key);
			return data;
		}


		public static void SetFloat(string key, float value, bool encrypt = true)
		{
			_fullKey = AllKeysData.AddKey(key, VarType.floatType, encrypt);
			if (encrypt)
			{
				ObscuredPrefs.SetFloat(key, value);
			}
			else
				UnityEngine.PlayerPrefs.SetFloat(key, value);

			if (_cacheAllData)
				SaveToCache(_fullKey, value);
			_lastChangeTime = Time.realtimeSinceStartup;
			DDebug.LogError("--------------- data change registered for key: " + key, LogTags.defaultTag);
		}


		public static int GetInt(string key, int defaultValue = DEFAULT_INT, StartTrackMode startTrackAs = StartTrackMode.encrypted)
		{
			_fullKey = AllKeysData.GetFullKeyFor(key);
			if (!string.IsNullOrEmpty(_fullKey))
			{
				// we already have the data
				if (AllKeysData.IsFullKeyEncrypted(_fullKey))
					return ObscuredPrefs.GetInt(key, defaultValue);
				return UnityEngine.PlayerPrefs.GetInt(key, defaultValue);
			}
			else if (_keysNeverSaved.Contains(key))
				return defaultValue;

			int data = defaultValue;
			if (ObscuredPrefs.HasKey(key))
			{

				data = ObscuredPrefs.GetInt(key);
				if (startTrackAs == StartTrackMode.notEncrypted)
				{
					ObscuredPrefs.DeleteKey(key);
					UnityEngine.PlayerPrefs.SetInt(key, data);
					AllKeysData.AddKey(key, VarType.intType, false);
				}
				else
					AllKeysData.AddKey(key, VarType.intType, true);
			}
			else if (UnityEngine.PlayerPrefs.HasKey(key))
			{
				data = UnityEngine.PlayerPrefs.GetInt(key);
				if (startTrackAs == StartTrackMode.encrypted)
				{
					UnityEngine.PlayerPrefs.DeleteKey(key);
					ObscuredPrefs.SetInt(key, data);
					AllKeysData.AddKey(key, VarType.intType, true);
				}
				else
					AllKeysData.AddKey(key, VarType.intType, false);
			}
			else
				_keysNeverSaved.Add(key);
			return data;
		}


		public static void SetInt(string key, int value, bool encrypt = true)
		{
			_fullKey = AllKeysData.AddKey(key, VarType.intType, encrypt);
			if (encrypt)
			{
				ObscuredPrefs.SetInt(key, value);
			}
			else
				UnityEngine.PlayerPrefs.SetInt(key, value);

			if (_cacheAllData)
				SaveToCache(_fullKey, value);
			_lastChangeTime = Time.realtimeSinceStartup;
			DDebug.LogError("--------------- data change registered for key: " + key, LogTags.defaultTag);
		}


		public static long GetLong(string key, long defaultValue = DEFAULT_LONG, StartTrackMode startTrackAs = StartTrackMode.encrypted)
		{
			_fullKey = AllKeysData.GetFullKeyFor(key);
			if (!string.IsNullOrEmpty(_fullKey))
			{
				// we already have the data
				if (AllKeysData.IsFullKeyEncrypted(_fullKey))
					return ObscuredPrefs.GetLong(key, defaultValue);

				if (!UnityEngine.PlayerPrefs.HasKey(key))
					return defaultValue;

				long longData;
				// Unencrypted longs are stored as decimal text because PlayerPrefs has no long
				// setter. An unparsable value yields 0, not defaultValue.
				long.TryParse(UnityEngine.PlayerPrefs.GetString(key, "0"), out longData);
				return longData;
			}
			else if (_keysNeverSaved.Contains(key))
				return defaultValue;

			long data = defaultValue;
			if (ObscuredPrefs.HasKey(key))
			{
				data = ObscuredPrefs.GetLong(key, defaultValue);
				if (startTrackAs == StartTrackMode.notEncrypted)
				{
					ObscuredPrefs.DeleteKey(key);
					UnityEngine.PlayerPrefs.SetString(key, data.ToString());
					AllKeysData.AddKey(key, VarType.longType, false);
				}
				else
					AllKeysData.AddKey(key, VarType.longType, true);
			}
			else if (UnityEngine.PlayerPrefs.HasKey(key))
			{
				long.TryParse(UnityEngine.PlayerPrefs.GetString(key, "0"), out data);
				if (startTrackAs == StartTrackMode.encrypted)
				{
					UnityEngine.PlayerPrefs.DeleteKey(key);
					ObscuredPrefs.SetLong(key, data);
					AllKeysData.AddKey(key, VarType.longType, true);
				}
				else
					AllKeysData.AddKey(key, VarType.longType, false);
			}
			else
				_keysNeverSaved.Add(key);
			return data;
		}


		public static void SetLong(string key, long value, bool encrypt = true)
		{
			_fullKey = AllKeysData.AddKey(key, VarType.longType, encrypt);
			if (encrypt)
			{
				ObscuredPrefs.SetLong(key, value);
			}
			else
				UnityEngine.PlayerPrefs.SetString(key, value.ToString());

			if (_cacheAllData)
				SaveToCache(_fullKey, value);
			_lastChangeTime = Time.realtimeSinceStartup;
			DDebug.LogError("--------------- data change registered for key: " + key, LogTags.defaultTag);
		}


		public static bool GetBool(string key, bool defaultValue = DEFAULT_BOOL, StartTrackMode startTrackAs = StartTrackMode.encrypted)
		{
			_fullKey = AllKeysData.GetFullKeyFor(key);
			if (!string.IsNullOrEmpty(_fullKey))
			{
				// we already have the data
				if (AllKeysData.IsFullKeyEncrypted(_fullKey))
					return ObscuredPrefs.GetBool(key, defaultValue);

				return UnityEngine.PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
			}
			else if (_keysNeverSaved.Contains(key))
				return defaultValue;

			bool data = defaultValue;
			if (ObscuredPrefs.HasKey(key))
			{
				data = ObscuredPrefs.GetBool(key, defaultValue);
				if (startTrackAs == StartTrackMode.notEncrypted)
				{
					ObscuredPrefs.DeleteKey(key);
					UnityEngine.PlayerPrefs.SetInt(key, data ? 1 : 0);
					AllKeysData.AddKey(key, VarType.boolType, false);
				}
				else
					AllKeysData.AddKey(key, VarType.boolType, true);
			}
			else if (UnityEngine.PlayerPrefs.HasKey(key))
			{
				data = UnityEngine.PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
				if (startTrackAs == StartTrackMode.encrypted)
				{
					UnityEngine.PlayerPrefs.DeleteKey(key);
					ObscuredPrefs.SetBool(key, data);
					AllKeysData.AddKey(key, VarType.boolType, true);
				}
				else
					AllKeysData.AddKey(key, VarType.boolType, false);
			}
			else
				_keysNeverSaved.Add(key);
			return data;
		}


		public static void SetBool(string key, bool value, bool encrypt = true)
		{
			_fullKey = AllKeysData.AddKey(key, VarType.boolType, encrypt);
			if (encrypt)
				ObscuredPrefs.SetBool(key, value);
			else
				UnityEngine.PlayerPrefs.SetInt(key, value ? 1 : 0);

			if (_cacheAllData)
				SaveToCache(_fullKey, value);
			_lastChangeTime = Time.realtimeSinceStartup;
			DDebug.LogError("--------------- data change registered for key: " + key, LogTags.defaultTag);
		}

		/// <summary>
		/// Deletes the key.
		/// </summary>
		public static void DeleteKey(string key)
		{
			// RemoveKey clears only the first registry entry with this base key. Any other full
			// key sharing the base key stays registered.
			_fullKey = AllKeysData.RemoveKey(key);
			if (!string.IsNullOrEmpty(_fullKey))
			{
				string baseKey = AllKeysData.ExtractBaseKeyFrom(_fullKey);
				if (AllKeysData.IsFullKeyEncrypted(_fullKey))
					ObscuredPrefs.DeleteKey(baseKey);
				else
					UnityEngine.PlayerPrefs.DeleteKey(baseKey);
				_lastChangeTime = Time.realtimeSinceStartup;
				DDebug.LogError("--------------- data change registered for deleted key: " + key, LogTags.defaultTag);
			}
			else if (UnityEngine.PlayerPrefs.HasKey(key))
				UnityEngine.PlayerPrefs.DeleteKey(key);
			else // it is encrypted
				ObscuredPrefs.DeleteKey(key);
		}


		/// <summary>
		/// Deletes all the data that has ever been saved to persistent memory.
		/// </summary>
		public static void DeleteAll()
		{
			int numKeys = AllKeysData.GetNumKeys();
			_allKeys = AllKeysData.GetAllFullKeys();
			_allEncryptedFlags = AllKeysData.GetAllEncryptedFlags();
			Debug.Log("DeleteAll() " + numKeys);
			string baseKey;
			bool encrypted;
			// Loops to numKeys, not to the array length, because the arrays are padded with spare
			// slots after the live entries.
			for (int i = 0; i < numKeys; i++)
			{
				baseKey = AllKeysData.ExtractBaseKeyFrom(_allKeys[i]);
				encrypted = _allEncryptedFlags[i];
				if (encrypted)
					ObscuredPrefs.DeleteKey(baseKey);
				else
					UnityEngine.PlayerPrefs.DeleteKey(baseKey);
			}
			// The registry is cleared only after every listed key has been deleted, since the loop
			// reads its arrays. The session list of never-saved keys is not cleared here.
			AllKeysData.RemoveAll();

		}


		/// <summary>
		/// Determines whether data is already tracked under this key.
		/// </summary>
		public static bool IsTracked(string key)
		{
			_fullKey = AllKeysData.GetFullKeyFor(key);
			return !string.IsNullOrEmpty(_fullKey);
		}


		/// <summary>
		/// Determines whether data is already stored under this key.
		/// </summary>
		public static bool HasKey(string key)
		{
			_fullKey = AllKeysData.GetFullKeyFor(key);
			if (string.IsNullOrEmpty(_fullKey))
			{
				// this key has never been saved in this session
				if (ObscuredPrefs.HasKey(key))
					return true;
				else if (UnityEngine.PlayerPrefs.HasKey(key))
					return true;
				return false;
			}
			if (AllKeysData.IsFullKeyEncrypted(_fullKey))
				return ObscuredPrefs.HasKey(key);
			return UnityEngine.PlayerPrefs.HasKey(key);
		}


		/// <summary>
		/// Gets all the data that is currently saved in persistent memory.
		/// </summary>
		public static Dictionary<string, object> GetWholeSavedData()
		{

			int numKeys = AllKeysData.GetNumKeys();
			_allKeys = AllKeysData.GetAllFullKeys();
			_allTypes = AllKeysData.GetAllVarTypes();
			_allEncryptedFlags = AllKeysData.GetAllEncryptedFlags();
			_wholeSavedData = new Dictionary<string, object>();

			object data;
			string fullKey;
			string baseKey;
			VarType varType;
			bool encrypted;
			for (int i = 0; i < numKeys; i++)
			{
				data = null;
				fullKey = _allKeys[i];
				baseKey = AllKeysData.ExtractBaseKeyFrom(fullKey);
				encrypted = _allEncryptedFlags[i];
				varType = _allTypes[i];

				// Each type is read the same way its setter wrote it: bools as 1 or 0 ints,
				// unencrypted longs as text. A key registered as type none is logged and skipped.
				if (varType.Equals(VarType.floatType))
				{
					if (encrypted)
						data = ObscuredPrefs.GetFloat(baseKey, 0f);
					else
						data = UnityEngine.PlayerPrefs.GetFloat(baseKey, 0f);
				}
				else if (varType.Equals(VarType.intType))
				{
					if (encrypted)
						data = ObscuredPrefs.GetInt(baseKey, 0);
					else
						data = UnityEngine.PlayerPrefs.GetInt(baseKey, 0);
				}
				else if (varType.Equals(VarType.stringType))
				{
					if (encrypted)
						data = ObscuredPrefs.GetString(baseKey, string.Empty);
					else
						data = UnityEngine.PlayerPrefs.GetString(baseKey, string.Empty);
				}
				else if (varType.Equals(VarType.boolType))
				{
					if (encrypted)
						data = ObscuredPrefs.GetBool(baseKey, false);
					else
						data = UnityEngine.PlayerPrefs.GetInt(baseKey, 0) == 1;
				}
				else if (varType.Equals(VarType.longType))
				{
					if (encrypted)
						data = ObscuredPrefs.GetLong(baseKey, 0);
					else
					{
						long longData;
						long.TryParse(UnityEngine.PlayerPrefs.GetString(baseKey, "0"), out longData);
						data = longData;
					}
				}
				else
				{
					Debug.LogError("Trying to get not handled PlayerPrefs type: " + varType);
					continue;
				}
				if (data != null)
					_wholeSavedData.Add(ReplaceForbiddenCharacters(fullKey), data);
			}
			return _wholeSavedData;
		}


		/// <summary>
		/// This will overwrite all keys with the same name with the data in the dictionary
		/// </summary>
		public static void SetDataImage(Dictionary<string, object> image)
		{
			Debug.Log("----- STACK TRACE -----: " + StackTraceUtility.ExtractStackTrace());
			Debug.Log("Setting data image... ");
			try
			{
			string fullKey;
			string baseKey;
			VarType varType;
			bool encrypted;

			foreach (KeyValuePair<string, object> pair in image)
			{
				// The type and encryption come from the key's postfix, not from the value's
				// runtime type. The casts below throw if a value does not match that type, and the
				// catch then stops the rest of the import and rethrows, so the caller sees it failed.
				fullKey = RestoreForbiddenChars(pair.Key);
				baseKey = AllKeysData.ExtractBaseKeyFrom(fullKey);
				varType = AllKeysData.GetVarTypeOf(fullKey);
				encrypted = AllKeysData.IsFullKeyEncrypted(fullKey);
				AllKeysData.AddKey(baseKey, varType, encrypted);

				if (varType.Equals(VarType.floatType))
				{
					Debug.Log("Float " + baseKey);
					// Convert is used for float and int because a deserialized snapshot may hold
					// these as other numeric types. Strings, bools and longs are cast directly and
					// must already have the exact type.
					SetFloat(baseKey, System.Convert.ToSingle(pair.Value), encrypted);
				}
				else if (varType.Equals(VarType.intType))
				{
					Debug.Log("Int " + baseKey);
					SetInt(baseKey, System.Convert.ToInt32(pair.Value), encrypted);
				}
				else if (varType.Equals(VarType.stringType))
				{
					Debug.Log("String"  + baseKey);
					SetString(baseKey, (string)pair.Value, encrypted);
				}
				else if (varType.Equals(VarType.boolType))
				{
					Debug.Log("Bool"  + baseKey);
					SetBool(baseKey, (bool)pair.Value, encrypted);
				}
				else if (varType.Equals(VarType.longType))
				{
					Debug.Log("Long"  + baseKey);
					SetLong(baseKey, (long)pair.Value, encrypted);
				}
				else {
					Debug.LogError("Trying to set not handled PlayerPrefs type: " + varType);
					continue;
					}
			}
			}catch(System.Exception e){
				Debug.Log("ERROR SAVING DATA IMAGE: " + e);
				throw;
			}
		}


		//--------------------------------------------------------------------------
		// CACHE SYSTEM (debug)

		public static float GetLastTimeDataWasChanged()
		{
			return _lastChangeTime;
		}

		/// <summary>
		/// Flush the cached data. returns false if there was no cached data.
		/// </summary>
		public static bool FlushCachedData()
		{
			if (_cachedData == null || _cachedData.Count == 0)
				return false;

			// Replaying goes through the Set methods, which call SaveToCache again while caching
			// is on, so the replay walks a copy. The cache is cleared only after the replay, so
			// those re-added entries are dropped as well.
			SetDataImage(new Dictionary<string, object>(_cachedData));
			_cachedData.Clear();
			return true;
		}

		public static void Save()
		{
			// Unencrypted PlayerPrefs writes are committed to disk only here or at Unity's normal
			// shutdown.
			UnityEngine.PlayerPrefs.Save();
		}
		//--------------------------------------------------------------------------
		// AUXILIARY FUNCTIONS

		static string RestoreForbiddenChars(string key)
		{
			string charToRestore = string.Empty;
			// Escapes are undone in array order. For example "%_db_ie" becomes "a.b_ie" again.
			// This only restores the key correctly when the original text never contained one of
			// the escape sequences.
			for (int i = 0; i < NUM_FORBIDDEN_CHARS; ++i)
			{
				charToRestore = CHARS_TO_REPLACE_FORBIDDEN[i];
				if (key.Contains(charToRestore))
					key = key.Replace(charToRestore, FORBIDDEN_CHARS[i]);
			}
			return key;
		}


		/// <summary>
		/// Each forbidden character is swapped for its escape sequence from
		/// CHARS_TO_REPLACE_FORBIDDEN at the same index.
		/// </summary>
		static string ReplaceForbiddenCharacters(string key)
		{
			string charToReplace = string.Empty;
			for (int i = 0; i < NUM_FORBIDDEN_CHARS; ++i)
			{
				charToReplace = FORBIDDEN_CHARS[i];
				if (key.Contains(charToReplace))
					key = key.Replace(charToReplace, CHARS_TO_REPLACE_FORBIDDEN[i]);
			}
			return key;
		}
		//--------------------------------------------------------------------------


		/// <summary>
		/// This function emulates the behavior of actually writing the data, this way we can freely overwrite any data
		/// we want, but avoid having to do this in an IN SYNC state.
		/// </summary>
		static void SaveToCache(string fullKey, object value)
		{
			// Keyed by full key, so a later write of the same key and type overwrites the earlier
			// one, and only the last value is replayed.
			if (_cachedData == null)
				_cachedData = new Dictionary<string, object>();

			if (_cachedData.ContainsKey(fullKey))
				_cachedData[fullKey] = value;
			else
				_cachedData.Add(fullKey, value);
		}
	}
}
