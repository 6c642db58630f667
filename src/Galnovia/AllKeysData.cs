/*
 *	class to isolate the handling of keys being used by PersistentData class to write a read data
 *	in persistent memory.
 *
 *	This way we can provide an ADDITIONAL level of security when keys are persisted.
 ****************************************************************************************/

using UnityEngine;


namespace Galnovia
{
	/// <summary>
	/// Keeps a registry of every key written to persistent memory, held in four parallel arrays and
	/// also persisted as one separator-joined string under ALL_KEYS_KEY. A full key is the base key
	/// plus a postfix: '_', a type letter, and 'e' when the value is encrypted.
	/// </summary>
	internal static class AllKeysData
	{
		/// <summary>
		/// When the arrays fill up, they grow by this many slots.
		/// </summary>
		private const int KEYS_COUNT_INCREASE = 100;
		private const string ALL_KEYS_KEY = "PersistentDataAllKeys";
		private const string KEYS_SEPARATOR = ";";
		private const char POSTFIX_SEPARATOR = '_';
		private const char KEY_ENCRYPTED = 'e';
		private const char TYPE_INT = 'i';
		private const char TYPE_FLOAT = 'f';
		private const char TYPE_STRING = 's';
		private const char TYPE_BOOL = 'b';
		private const char TYPE_LONG = 'l';
		private static char[] ALL_VAR_TYPES_POSTFIXES = new char[] { TYPE_INT, TYPE_FLOAT, TYPE_STRING, TYPE_BOOL, TYPE_LONG };

		/// <summary>
		/// Slot i of each of these four arrays describes the same key. Only slots 0 to _numKeys-1
		/// are valid; the rest are spare capacity up to _arrayLengths.
		/// </summary>
		private static string[] _fullKeys;
		private static string[] _baseKeys;
		private static VarType[] _keysTypes;
		private static bool[] _keysEncrypted;
		/// <summary>
		/// Mirrors the valid full keys in slot order. This is the exact text that SaveAllDataKeys
		/// persists.
		/// </summary>
		private static string _fullKeysString;
		private static int _numKeys = 0;
		private static int _arrayLengths;
		/// <summary>
		/// Shared scratch index. Both lookup helpers overwrite it, so its value only holds until
		/// the next lookup.
		/// </summary>
		private static int _index;
		private static bool _initialized = false;

		public static void Initialize()
		{
			if (_initialized)
				return;
			GetAllDataKeys();
			_initialized = true;
		}


		/// <summary>
		/// Adds the full key to the array, if it was already there, does NOT add it again.
		/// </summary>
		public static string AddKey(string baseKey, VarType varType, bool encrypted)
		{
			if (!_initialized)
				Initialize();

			// Example: base key "score" as an encrypted int gives "score_ie"; unencrypted, it
			// gives "score_i".
			string fullKey = baseKey + GetPostfixFor(varType, encrypted);
			// Matching is on the full key, so the same base key with another type or encryption
			// flag is added as a separate entry.
			_index = GetFullKeyIndex(fullKey);
			if (_index < 0)
			{
				// This check avoids a leading separator when the list is empty.
				_fullKeysString = _fullKeysString == string.Empty ? fullKey : _fullKeysString + KEYS_SEPARATOR + fullKey;
				SaveAllDataKeys();

				// Grow only when every slot is used, so the write below stays in range.
				if (_numKeys >= _arrayLengths)
					ResizeArrays();

				_fullKeys[_numKeys] = fullKey;
				_baseKeys[_numKeys] = baseKey;
				_keysTypes[_numKeys] = varType;
				_keysEncrypted[_numKeys] = encrypted;
				_numKeys++;
				return fullKey;
			}
			return fullKey;
		}


		/// <summary>
		/// Removes the key. Returns the full key actually removed.
		/// </summary>
		public static string RemoveKey(string baseKey)
		{
			if (!_initialized)
				Initialize();

			string fullKeyRemoved = string.Empty;
			// Lookup is by base key, so only the first entry with that base key is removed.
			_index = GetBaseKeyIndex(baseKey);
			if (_index >= _numKeys || _index < 0)
				return fullKeyRemoved;

			fullKeyRemoved = _fullKeys[_index];

			// The removed slot is refilled with the last entry, which keeps removal constant-time
			// but changes order. Example: [a, b, c] minus a becomes [c, b].
			_numKeys--;

			// now we switch the last one with the one we're removing
			_fullKeys[_index] = _fullKeys[_numKeys];
			_fullKeys[_numKeys] = null;

			_baseKeys[_index] = _baseKeys[_numKeys];
			_baseKeys[_numKeys] = null;

			_keysTypes[_index] = _keysTypes[_numKeys];
			_keysTypes[_numKeys] = VarType.none;

			_keysEncrypted[_index] = _keysEncrypted[_numKeys];

			// re-create keys string
			System.Collections.Generic.List<string> keys = new System.Collections.Generic.List<string>(_fullKeys);
			keys = keys.GetRange(0, _numKeys);
			_fullKeysString = string.Join(KEYS_SEPARATOR, keys.ToArray());

			SaveAllDataKeys();

			return fullKeyRemoved;
		}


		public static bool ContainsFullKey(string fullKey)
		{
			if (!_initialized)
				Initialize();
			return GetFullKeyIndex(fullKey) > -1;
		}

		public static bool ContainsBaseKey(string baseKey)
		{
			if (!_initialized)
				Initialize();
			return GetBaseKeyIndex(baseKey) > -1;
		}


		/// <summary>
		/// Extracts the var type from the full key.
		/// </summary>
		public static VarType GetVarTypeOf(string fullKey)
		{
			// The type letter is the character right after the last '_'. This lets base keys
			// contain '_': "my_key_fe" gives 'f', which maps to floatType. An unknown letter gives
			// VarType.none.
			return Character2VarType(fullKey[fullKey.LastIndexOf(POSTFIX_SEPARATOR) + 1]);
		}


		/// <summary>
		/// Determines whether this var type shoud be encrypted.
		/// </summary>
		public static bool IsFullKeyEncrypted(string fullKey)
		{
			// Only a trailing 'e' marks encryption, as GetPostfixFor appends it last.
			return KEY_ENCRYPTED.Equals(fullKey[fullKey.Length - 1]);
		}


		/// <summary>
		/// Returns the full key used for a base key.
		/// </summary>
		public static string GetFullKeyFor(string baseKey)
		{
			if (!_initialized)
				Initialize();
			_index = GetBaseKeyIndex(baseKey);
			if (_index < 0)
				return string.Empty;
			return _fullKeys[_index];
		}


		public static int GetNumKeys()
		{
			if (!_initialized)
				Initialize();

			return _numKeys;
		}


		/// <summary>
		/// Returns the internal array itself, including spare slots; pair it with GetNumKeys to
		/// know how many entries are valid.
		/// </summary>
		public static string[] GetAllFullKeys()
		{
			if (!_initialized)
				Initialize();

			return _fullKeys;
		}

		public static VarType[] GetAllVarTypes()
		{
			if (!_initialized)
				Initialize();

			return _keysTypes;
		}


		public static bool[] GetAllEncryptedFlags()
		{
			if (!_initialized)
				Initialize();

			return _keysEncrypted;
		}


		public static string ExtractBaseKeyFrom(string fullKey)
		{
			// Cuts at the last '_', so "my_key_fe" becomes "my_key".
			return fullKey.Substring(0, fullKey.LastIndexOf(POSTFIX_SEPARATOR));
		}


		/// <summary>
		/// removes all the keys from the list
		/// </summary>
		public static void RemoveAll()
		{
			// Clearing the persisted string and reloading leaves zero keys with a fresh set of
			// spare slots.
			_fullKeysString = string.Empty;
			SaveAllDataKeys();
			GetAllDataKeys();
		}


		private static void GetAllDataKeys()
		{
			_fullKeysString = PlayerPrefs.GetString(ALL_KEYS_KEY, string.Empty);
			// RemoveEmptyEntries makes an empty stored string yield zero keys rather than one
			// empty key.
			_fullKeys = _fullKeysString.Split(new string[] { KEYS_SEPARATOR }, System.StringSplitOptions.RemoveEmptyEntries);
			// The arrays start exactly as long as the key count; the resize at the end then adds
			// spare capacity.
			_numKeys = _arrayLengths = _fullKeys.Length;
			_baseKeys = new string[_numKeys];
			_keysTypes = new VarType[_numKeys];
			_keysEncrypted = new bool[_numKeys];
			string fullKey;
			for (int i = 0; i < _numKeys; i++)
			{
				fullKey = _fullKeys[i];
				_baseKeys[i] = fullKey.Substring(0, fullKey.LastIndexOf(POSTFIX_SEPARATOR));
				_keysTypes[i] = GetVarTypeOf(fullKey);
				_keysEncrypted[i] = IsFullKeyEncrypted(fullKey);
			}
			// Without this call, the arrays would be full after loading.
			ResizeArrays();
		}


		private static void SaveAllDataKeys()
		{
			PlayerPrefs.SetString(ALL_KEYS_KEY, _fullKeysString);
		}


		private static int GetFullKeyIndex(string fullKey)
		{
			// This is a linear scan over the valid slots only.
			_index = 0;
			while (_index < _numKeys)
			{
				if (fullKey.Equals(_fullKeys[_index]))
					return _index;
				_index++;
			}
			return -1;
		}


		private static int GetBaseKeyIndex(string baseKey)
		{
			_index = 0;
			while (_index < _numKeys)
			{
				if (baseKey.Equals(_baseKeys[_index]))
					return _index;
				_index++;
			}
			return -1;
		}

		private static string GetPostfixFor(VarType varType, bool encrypted)
		{
			if (encrypted)
				return string.Format("{0}{1}{2}", POSTFIX_SEPARATOR, VarType2Charcater(varType), KEY_ENCRYPTED);
			return string.Format("{0}{1}", POSTFIX_SEPARATOR, VarType2Charcater(varType));
		}


		/// <summary>
		/// arrays are made bigger; they are never made shorter.
		/// </summary>
		private static void ResizeArrays()
		{
			// Array.Resize keeps existing elements and appends default values.
			_arrayLengths += KEYS_COUNT_INCREASE;
			System.Array.Resize<string>(ref _fullKeys, _arrayLengths);
			System.Array.Resize<string>(ref _baseKeys, _arrayLengths);
			System.Array.Resize<VarType>(ref _keysTypes, _arrayLengths);
			System.Array.Resize<bool>(ref _keysEncrypted, _arrayLengths);
		}


		private static char VarType2Charcater(VarType varType)
		{
			switch (varType)
			{
				case VarType.intType:
					return TYPE_INT;
				case VarType.floatType:
					return TYPE_FLOAT;
				case VarType.stringType:
					return TYPE_STRING;
				case VarType.boolType:
					return TYPE_BOOL;
				case VarType.longType:
					return TYPE_LONG;
			}
			// Types without a letter get '@'. Character2VarType maps any such letter back to
			// VarType.none.
			return '@';
		}


		private static VarType Character2VarType(char typeCharacter)
		{
			switch (typeCharacter)
			{
				case TYPE_INT:
					return VarType.intType;
				case TYPE_FLOAT:
					return VarType.floatType;
				case TYPE_STRING:
					return VarType.stringType;
				case TYPE_BOOL:
					return VarType.boolType;
				case TYPE_LONG:
					return VarType.longType;
			}
			return VarType.none;
		}
	}
}
