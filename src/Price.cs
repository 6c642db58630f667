/*
 * Holds a price as a currency type plus a numeric value and, for real-money prices, store-supplied
 * text, symbol and code, and persists it under a caller-given key. Save writes only the fields
 * that differ from their defaults, so LoadSaved restores the defaults for anything missing. Both
 * methods build every entry key from the same prefix and suffixes, so the two must stay in step.
 * When the numeric value is unset (negative), Value parses it lazily from the string value through
 * String2Float and caches the result.
 */
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// Can't have real price in runtime due to IAP. but have it mocked to avoid error messages
/// </summary>
[System.Serializable]
public class Price
{
	/// <summary>
	/// Doubles as the unset marker for both string fields: Value, Save and LoadSaved all compare
	/// against it.
	/// </summary>
	public const string DEFAULT_PRICE_TXT = "BUY";

	/// <summary>
	/// Entry keys are prefix + caller key + suffix, so key "gold" stores its value under
	/// "Price_gold_V" and its currency type under "Price_gold_CT".
	/// </summary>
	private const string KEY_BASE ="Price_";
	private const string VALUE_KEY ="_V";
	private const string CURRENCY_TYPE_KEY ="_CT";
	private const string STRING_VALUE_KEY ="_SV";
	private const string FORMATTED_STRING_VALUE_KEY = "_FSV";
	private const string CURRENCY_SYMBOL_KEY = "_CS";
	private const string CURRENCY_CODE_KEY ="_CC";

	[SerializeField]
	private Currency _currencyType;
	//assumed to be positive. negative values may be used for error cases
	[SerializeField]
	private float _value = -1;
	private string _stringValue = DEFAULT_PRICE_TXT;
	private string _formattedStringValue = DEFAULT_PRICE_TXT;
	private string _currencySymbol= string.Empty;
	private string _currencyCode= string.Empty;

	/// <summary>
	/// Characters kept by String2Float; the point is included so it passes the digit filter, and it
	/// is then handled separately.
	/// </summary>
	private const string numericChars = "1234567890.";
	private const char punctuationChar = '.';

	public Currency CurrencyType {
	get { return _currencyType;}
		set { _currencyType = value; }
	}

	/// <summary>
	/// A negative _value is replaced by the parsed string value and cached; if parsing returns -1
	/// the field stays negative and the string is parsed again on the next read. With no string
	/// value set, an error is logged and 100000000 is returned without caching.
	/// </summary>
	public float Value {
		get {
			if (_value < 0)
			{
				if (_stringValue != DEFAULT_PRICE_TXT)
				{
					_value = String2Float(_stringValue);
				} else {
					DDebug.LogError("Price value request when value is not set.");
					return 100000000;
				}
			}
			return _value;
		}
		set { _value = value; }
	}
	public string StringValue {
		get { return _stringValue;  }
		set { _stringValue = value; }
	}
	public string FormattedStringValue {
		get { return _formattedStringValue; }
		set { _formattedStringValue = value; }
	}
	public string CurrencyCode {
		get { return _currencyCode;  }
		set { _currencyCode = value; }
	}
	public string CurrencySymbol {
		get { return _currencySymbol;}
		set { _currencySymbol = value; }
	}

	/// <summary>
	/// Copies all six fields into a new instance, including the serialized _value and
	/// _currencyType.
	/// </summary>
	public Price Clone()
	{
		return new Price ()
		{
			_currencyType = this._currencyType,
			_value = this._value,
			_stringValue = this._stringValue,
			_formattedStringValue = this._formattedStringValue,
			_currencySymbol = this._currencySymbol,
			_currencyCode = this._currencyCode
		};
	}

	/// <summary>
	/// Deletes all six suffix entries for the key whether or not they exist, then calls Save on the
	/// store.
	/// </summary>
	public static void RemoveSave(string key)
	{
		key = KEY_BASE + key;
		Galnovia.PersistentData.DeleteKey(key + VALUE_KEY);
		Galnovia.PersistentData.DeleteKey(key + CURRENCY_TYPE_KEY);
		Galnovia.PersistentData.DeleteKey(key + STRING_VALUE_KEY);
		Galnovia.PersistentData.DeleteKey(key + FORMATTED_STRING_VALUE_KEY);
		Galnovia.PersistentData.DeleteKey(key + CURRENCY_SYMBOL_KEY);
		Galnovia.PersistentData.DeleteKey(key + CURRENCY_CODE_KEY);
		Galnovia.PersistentData.Save();
	}

	/// <summary>
	/// Saves price. Does nothing if price is null. If overlying saves exist they are deleted. otherwise they would stay there when save values are removed
	/// </summary>
	public static void Save(Price price, string key)
	{
		if (price == null)
		{
			DDebug.LogError("Attempt to save null Price with key "+key);
			return;
		}

		// Only the value and currency-type keys are probed, but RemoveSave deletes all six, so
		// string, symbol or code entries from an earlier real-money save are removed as well.
		if (Galnovia.PersistentData.HasKey (KEY_BASE + key + VALUE_KEY)
			|| Galnovia.PersistentData.HasKey (KEY_BASE + key + CURRENCY_TYPE_KEY))
			RemoveSave (key);


		// Prefixing happens after the existence check because RemoveSave adds KEY_BASE itself.
		key = KEY_BASE+key;

		// This check runs after the removal, so saving a price with Currency.none leaves the key
		// with no entries at all.
		if(price._currencyType == Currency.none){
			DDebug.LogError("Attempt to save price with not defined currency. Key: "+key);
			return;
		}
		Galnovia.PersistentData.SetInt(key + CURRENCY_TYPE_KEY, (int)price._currencyType, true);

		// A negative value is not written, so LoadSaved's default of -1 recreates the unset state.
		if(price._value >=0){
			Galnovia.PersistentData.SetFloat(key + VALUE_KEY, price._value, true);
		}
		// Text, symbol and code are stored only for Currency.real; other currencies round-trip
		// with just type and value.
		if (price._currencyType == Currency.real) {
			if(price._stringValue != DEFAULT_PRICE_TXT)
			Galnovia.PersistentData.SetString(key + STRING_VALUE_KEY, price._stringValue, true);

			if(price._formattedStringValue != DEFAULT_PRICE_TXT)
			Galnovia.PersistentData.SetString(key + FORMATTED_STRING_VALUE_KEY, price._formattedStringValue, true);
			
			if(price._currencySymbol != string.Empty)
			Galnovia.PersistentData.SetString(key + CURRENCY_SYMBOL_KEY, price._currencySymbol, true);

			if(price._currencyCode != string.Empty)
			Galnovia.PersistentData.SetString(key + CURRENCY_CODE_KEY, price._currencyCode, true);
		}
		Galnovia.PersistentData.Save();
	}

	/// <summary>
	/// returns null if price not saved with specified key
	/// </summary>
	public static Price LoadSaved(string key)
	{
		key = KEY_BASE+key;
		bool hasVal = Galnovia.PersistentData.HasKey (key + VALUE_KEY);
		bool hasCt = Galnovia.PersistentData.HasKey (key + CURRENCY_TYPE_KEY);
		// The currency-type entry alone decides whether a save exists; a missing value entry
		// yields -1, which makes Value fall back to parsing the string value.
		if (!Galnovia.PersistentData.HasKey (key + CURRENCY_TYPE_KEY))
			return null;
		Price price = new Price ();
		price._value = Galnovia.PersistentData.GetFloat (key + VALUE_KEY, -1, Galnovia.PersistentData.StartTrackMode.encrypted);
		price._currencyType = (Currency) Galnovia.PersistentData.GetInt(key + CURRENCY_TYPE_KEY, 0, Galnovia.PersistentData.StartTrackMode.encrypted);
		// Non-real currencies keep the constructor defaults for the four string fields.
		if(price._currencyType == Currency.real){
			price._stringValue = Galnovia.PersistentData.GetString(key + STRING_VALUE_KEY, DEFAULT_PRICE_TXT, Galnovia.PersistentData.StartTrackMode.encrypted);
			price._formattedStringValue = Galnovia.PersistentData.GetString(key + FORMATTED_STRING_VALUE_KEY, DEFAULT_PRICE_TXT, Galnovia.PersistentData.StartTrackMode.encrypted);
			price._currencySymbol = Galnovia.PersistentData.GetString(key + CURRENCY_SYMBOL_KEY, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
			price._currencyCode = Galnovia.PersistentData.GetString(key + CURRENCY_CODE_KEY, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		return price;

	}

	/// <summary>
	/// parses string and returns price
	/// </summary>
	public static float String2Float (string value)
	{
		//commas before the last punctuation are thousands separators and are dropped; otherwise replace commas with punctuation for Float.Parse to work correctly
		int commaIndex = value.IndexOf (',');
		// "1,234.56" has its comma before the last point, so commas are dropped, giving "1234.56";
		// "12,50 €" has no point, LastIndexOf returns -1, and the comma becomes a point, giving
		// "12.50 €".
		if (commaIndex > -1 && commaIndex < value.LastIndexOf (punctuationChar))
			value = value.Replace (",", string.Empty);
		else
			value = value.Replace (',', punctuationChar);
		//retain only numnbers and punctuation 
		StringBuilder numbers = new StringBuilder ();
		// Keeps the first run of digits with at most one point: leading non-digits and points
		// before any digit are skipped, and a second point or any other character after a digit
		// ends the scan, so "$1.2.3" yields "1.2".
		bool numberFound = false, punctuationPlaced = false;
		foreach (char c in value)
		{
			if (numericChars.IndexOf (c) > -1)
			{
				if (c == punctuationChar)
				{
					if (!numberFound)
						continue;
					if (punctuationPlaced)
						break;
					punctuationPlaced = true;
				}
				numberFound = true;
				numbers.Append (c);
			} else {
				if (numberFound)
					break;
			}
		}
		if (numbers.Length > 0)
		{
			// A trailing point, as in "5.-" reduced to "5.", gets a '0' appended so the text reads
			// "5.0".
			if (numbers[numbers.Length - 1] == punctuationChar)
				numbers.Append ('0');
		}
		// A string without digits, such as "BUY", returns -1, which Value keeps as an unset,
		// negative value.
		if (!numberFound) // no number in string
			return -1;

		// The invariant culture makes the point the decimal separator regardless of device locale,
		// which the normalization above relies on.
		return float.Parse (numbers.ToString (), CultureInfo.InvariantCulture);
	}
}
