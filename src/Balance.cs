/*
 * Base for ScriptableObject balance tables whose fields named with "prop_" hold lists of
 * BalanceProperty steps. CreateInit collects those field names by reflection and fills any null
 * list. On the first lookup, Batch expands every list into a flat float array keyed by the name
 * without "prop_", and GetPropValue then indexes that array.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityHelpers;

#region Class : Balance

[System.Serializable]
public class Balance : ScriptableObject {
	public string[] properties;
	
	[System.NonSerialized]
	private Dictionary<string, float[]> batch;
	
	
	
#region Public Methods
	
	public void CreateInit() {
		// The filter uses Contains, so any public field with "prop_" anywhere in its name is
		// included.
		properties = System.Array.ConvertAll(this.GetType().GetFields(), field => field.Name)
			.Where(name => name.Contains("prop_"))
			.ToArray();

		foreach(string propName in properties) {
			List<BalanceProperty> property = this.GetValue<List<BalanceProperty>>(propName);
			if(property == null) {
				property = new List<BalanceProperty>();
				this.SetValue(propName, property);
			}
		}
	}
	
	public float GetDefault(string propName) {
		// Reads the field named "def_" plus propName, for example def_velocityRun for
		// "velocityRun".
		return this.GetValue<float>("def_" + propName);
	}
	
	public float Get(string propName, float def) {
		// Always asks for index 1, the first slot of the expanded array.
		return GetPropValue(propName, 1, def);
	}
	
	#endregion
	
	
	
#region Private Methods

	float GetPropValue(string prop, int moduleIndex, float def) {
		if (batch == null) {
			Batch();
		}
		float[] list = batch[prop];
		// A property whose list was empty was stored as null, so it falls back to def.
		if(list == null) {
			return def;
		} else {
			// Indices below 1 are raised to 1, and indices at or past the array length return the
			// last entry, so the final step extends indefinitely.
			if(moduleIndex < 1) {
				moduleIndex = 1;
			}
			if(moduleIndex >= list.Length) {
				return list[list.Length - 1];
			} else {
				return list[moduleIndex - 1];
			}

		}
	}
	
	void Batch() {
		batch = new Dictionary<string, float[]>();
		foreach(string prop in properties) {
			List< BalanceProperty > values = this.GetValue< List< BalanceProperty > >(prop);
            if(values != null) {
				// Each step fills from its own 1-based _from up to just before the next step's
				// _from. Steps (2, from 1), (5, from 3), (9, from 6) give length 6 and the array
				// 2, 2, 5, 5, 5, 9.
				int length = values.Count > 0 ? values.Last()._from : 0;
                // A last step with _from 0 still yields a one-slot array holding its value.
                if(length == 0 && values.Count > 0) {
                    length = 1;
                }
				float[] list = length > 0 ? new float[length] : null;
                for(int i = 0; i < length; i++) {
                    list[i] = 0.0f;
                }
                for(int i2 = 0, n2 = values.Count - 1; i2 < n2; i2++) {
                    BalanceProperty currentSubsq = values[i2];
                    BalanceProperty nextSubsq = values[i2+1];

                    for(int k = currentSubsq._from-1; k <= nextSubsq._from-2; k++) {
                        list[k] = currentSubsq._value;
                    }
                }
                if(list != null) {
                    list[length-1] = values.Last()._value;
                }
				batch.Add(prop.Replace("prop_", string.Empty), list);
			}
		}
	}
	#endregion
}
#endregion
