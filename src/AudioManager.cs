/*
 * Reads and writes the master volume and mute flag of the FMOD master bus, and packs them into a
 * string dictionary for settings storage. Each accessor looks the bus up by path on every call, so
 * no bus handle is held between calls. GetAudioDictionary and SetAudioDictionary are the two ends
 * of a round trip: values are written with ToString and read back with float.Parse and bool.Parse.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour {

	//Functions for Settings
	public static Dictionary<string,string> GetAudioDictionary()
	{
		Dictionary<string, string> audioDictionary = new Dictionary<string, string>();
		audioDictionary.Add("MasterVolume", GetMasterVolume().ToString());
		audioDictionary.Add("MuteAll", IsMutingAll().ToString());

		return audioDictionary;
	}
	/// <summary>
	/// Both the "MasterVolume" and "MuteAll" keys must be present; a missing key throws
	/// KeyNotFoundException and an unparsable value throws FormatException.
	/// </summary>
	public static void SetAudioDictionary(Dictionary <string,string> values)
	{
		SetMasterVolume (float.Parse(values ["MasterVolume"]));
		MuteAll (bool.Parse(values["MuteAll"]));
	}

    //Get/Set
	public static float GetMasterVolume()
	{
		Bus masterBus = RuntimeManager.GetBus ("bus:/MasterBus");
		float volume = 0f;

		masterBus.getFaderLevel (out volume);

		return volume;
	}
	public static bool IsMutingAll()
	{
		Bus masterBus = RuntimeManager.GetBus ("bus:/MasterBus");
		bool value = false;

		masterBus.getMute (out value);

		return value;
	}

	public static void SetMasterVolume(float volume)
	{
		Bus masterBus = RuntimeManager.GetBus ("bus:/MasterBus");
		// Values outside 0..1 are clamped, so 1.5 is set as 1 and -0.2 as 0.
		masterBus.setFaderLevel (Mathf.Clamp01(volume));
	}
	public static void MuteAll(bool value)
	{
		Bus masterBus = RuntimeManager.GetBus ("bus:/MasterBus");
		masterBus.setMute (value);
	}
}
