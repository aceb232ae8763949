/*
 * Loads the save file lazily, the first time any public method calls CheckLoad, then serves reads
 * and writes from the in-memory dictionary. Writes only set the shouldSave flag. The SaveCheck
 * coroutine started by Load tests that flag each second and rewrites the whole file when it is
 * set. A missing, unreadable or non-object file starts an empty store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
///     Stores key/value pairs in a JSON file in the persistent data folder. Changes are written to disk
///     at most once per second.
/// </summary>
public class SaveHandler
{
	static string SAVE_PATH = Path.Combine(Application.persistentDataPath, "save.ur");

	static Dictionary<string, object> values;
	static Coroutine saveCheckCr;
	static bool shouldSave = false;
	static bool loaded = false;

	static void Load()
	{
		try
		{
			// The ?? covers JSON that parses to something other than an object, and the catch
			// covers a missing or unreadable file.
			values = Json.Deserialize(File.ReadAllText(SAVE_PATH)) as Dictionary<string, object> ?? new Dictionary<string, object>();
		}
		catch
		{
			values = new Dictionary<string, object>();
		}

		Coroutines.SecureStart(SaveCheck(), ref saveCheckCr);
	}

	public static bool HasValue(string key)
	{
		CheckLoad();
		return values.ContainsKey(key);
	}

	public static T GetValue<T>(string key, object defaultValue = null)
	{
		CheckLoad();

		// Convert.ChangeType adapts the stored JSON type, so a stored long 5 read as GetValue<int>
		// returns 5.
		if (HasValue(key))
			return (T)Convert.ChangeType(values[key], typeof(T));

		// A default is converted the same way, so GetValue<int>("k", "3") returns 3 when k is
		// absent.
		if (defaultValue != null)
			return (T)Convert.ChangeType(defaultValue, typeof(T));

		return default(T);
	}

	public static void SetValue(string key, object value)
	{
		CheckLoad();
		values[key] = value;
		shouldSave = true;
	}

	public static void RemoveValue(string key)
	{
		CheckLoad();

		if (HasValue(key))
		{
			values.Remove(key);
			shouldSave = true;
		}
	}

	static void Save()
	{
		try
		{
			var json = Json.Serialize(values);
			File.WriteAllText(SAVE_PATH, json);
		}
		catch (Exception e)
		{
			Debug.Log("[Save error] " + e);
		}
	}

	static IEnumerator SaveCheck()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);

			if (shouldSave)
			{
				Save();
				// The flag is cleared even when Save only logged an exception, so a failed write
				// is retried only after another change.
				shouldSave = false;
			}
		}
	}

	static void CheckLoad()
	{
		if (!loaded)
		{
			Load();
			// loaded is set after Load returns, so a second Load and a second coroutine are not
			// started by later calls.
			loaded = true;
		}
	}
}
