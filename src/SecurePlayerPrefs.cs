using UnityEngine;
using System;
using System.Text;

/// <summary>
/// The API class that holds all low-level functionality of SecurePlayerPrefs.
///
/// Call the SetX and GetX functions of the SecurePlayerPrefs class with the same
/// syntax as the regular PlayerPrefs class, e.g.,
///
///		SecurePlayerPrefs.SetInt("myIntKey", 123);
///		int myInt = SecurePlayerPrefs.GetInt("myIntKey");
/// </summary>
public class SecurePlayerPrefs : MonoBehaviour {
    #region HashGen
    /// <summary>
    /// Writes use only index 0 of each array, but reads try every pair, so entries written with any
    /// listed salt stay readable.
    /// </summary>
    private static byte[][] saltArrayValue = new byte[][] {Encoding.UTF8.GetBytes("VALUE_SALT_0_PLACEHOLDER_32BYTES"),
		Encoding.UTF8.GetBytes("VALUE_SALT_1_PLACEHOLDER_32BYTES"),
		Encoding.UTF8.GetBytes("VALUE_SALT_2_PLACEHOLDER_32BYTES") };

	private static byte[][] saltArrayCompare = new byte[][] {Encoding.UTF8.GetBytes("COMPR_SALT_0_PLACEHOLDER_32BYTES"),
		Encoding.UTF8.GetBytes("COMPR_SALT_1_PLACEHOLDER_32BYTES"),
		Encoding.UTF8.GetBytes("COMPR_SALT_2_PLACEHOLDER_32BYTES") };

	#endregion

	/// <summary>
	/// Assigns a named int 
	/// </summary>
	/// <param name="key">access global stored variable by this key after called.</param>
	/// <param name="value">value to assigned to key</param>	
	public static void SetInt(string key, int value) {
		SetString(key, value);
	}
	
	public static void SetBool(string key, bool value) {
		SetString(key, value);
	}
	
	public static void SetFloat(string key, float value) {
		// Four decimals with group separators in the current culture, e.g. 1234.56789 becomes
		// "1,234.5679" in English; float.TryParse accepts the separators.
		SetString(key, value.ToString("N4"));
	}
	
	public static void SetEnum<T>(string key, T value) {
        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("value is not an Enum", "value is not an Enum");
        }
		
		SetString(key, value.ToString());
	}
	
	/// <summary>
	/// The save is queued, not immediate, so a GetString right afterwards can still return the old
	/// value. A null value throws on ToString.
	/// </summary>
	public static void SetString<T>(string key, T value) {
		SavePlayerPrefJob job = new SavePlayerPrefJob();
		job.Initialize(key, value.ToString(), saltArrayValue[0], saltArrayCompare[0]);
		GalvoTix.ThreadManager.AddJobToQueue(job);
	}
	
	/// <summary>
	/// Get an int stored in named key; return defaultValue if not present.
	/// </summary>	
	public static int GetInt(string key, int defaultValue = 0) {
		string value = GetString(key, defaultValue.ToString());
		int stringToIntAttempt;
		if(int.TryParse(value, out stringToIntAttempt)){
			return stringToIntAttempt;
		}
		
		return defaultValue;
	}
	
	public static float GetFloat(string key, float defaultValue = 0) {
		string value = GetString(key, defaultValue.ToString());
		float stringToFloatAttempt;
		if(float.TryParse(value, out stringToFloatAttempt)){
			return stringToFloatAttempt;
		}
		
		return defaultValue;
	}
	
	/// <summary>
	/// SetBool stores "True"/"False", which bool.TryParse reads back.
	/// </summary>
	public static bool GetBool(string key, bool defaultValue = false) {
		string value = GetString(key, defaultValue.ToString());
		bool stringToBoolAttempt;
		if(bool.TryParse(value, out stringToBoolAttempt)){
			return stringToBoolAttempt;
		}
		
		return defaultValue;
	}
	
	public static T GetEnum<T>(string key, T defaultValue) {
		string value = GetString(key, defaultValue.ToString());
		// IsDefined matches enum names case-sensitively; an unknown stored name falls back to the
		// default.
		if(Enum.IsDefined(typeof(T), value)){
			return (T)Enum.Parse(typeof(T), value);
		}
		
		return (T)Enum.Parse(typeof(T), defaultValue.ToString());
	}

	public static string GetString(string key, string defaultValue = null) {
 		// Both entries must exist; if either is missing, the default is returned.
 		if (!PlayerPrefs.HasKey (key + "_value") || !PlayerPrefs.HasKey (key + "_compare")) {
			return defaultValue;
		}
		
		string value = PlayerPrefs.GetString(key + "_value");
		
		if(string.IsNullOrEmpty(value)){
			return defaultValue;
		}
        

		bool hashMatches = false;
		string compare = string.Empty;
		string original = string.Empty;

		// A value is accepted only if some value salt and some compare salt decrypt to the same
		// non-empty text, at most 3×3 tries.
		for (int i = 0; i < saltArrayCompare.Length; i++) {
			compare = Crypto.Decrypt (PlayerPrefs.GetString (key + "_compare"), saltArrayCompare [i]);

			if (!string.IsNullOrEmpty(compare)) {
				for (int j = 0; j < saltArrayValue.Length; j++) {
					original = Crypto.Decrypt (value, saltArrayValue [j]);

					if (!string.IsNullOrEmpty(original) && original.Equals(compare)) {
						hashMatches = true;
						break;
					}
				}
			}

			if (hashMatches) {
				break;
			}
		}

		// Without a match, original holds the last failed attempt, so the default is returned
		// instead.
		if (hashMatches) {
			return original;
		} 
		
		//random values will not produce matches so is highly likely we are using and addressing
		//a differently encrypted string
		return defaultValue;
	}
}
