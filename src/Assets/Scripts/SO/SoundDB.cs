/*
 * Inspector-filled asset grouping named audio clips into thirteen arrays by use, such as fights,
 * rift and team battles. The getters merge these arrays into broader categories: effects, music,
 * ambiences and weather. Each call builds a new array.
 */
using System;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "SoundDB", menuName = "ScriptableObjects/SoundDB", order = 1)]
public class SoundDB : ScriptableObject
{
	/// <summary>
	/// Pairs a name with its clip. Unity serializes the private fields so they can be set in the
	/// Inspector.
	/// </summary>
	[Serializable]
	public struct Sound
    {
		[SerializeField]
		private string name;
		[SerializeField]
		private AudioClip soundFile;

		public string Name
        {
            get { return name; }
        }
        public AudioClip SoundFile
        {
            get { return soundFile; }
        }
	}

	[SerializeField]
    private Sound[] musics;
    [SerializeField]
    private Sound[] roundMusics;
    [SerializeField]
    private Sound[] fightAmbiences;
    [SerializeField]
    private Sound[] fightKOs;
    [SerializeField]
    private Sound[] sfxs;
    [SerializeField]
    private Sound[] ambiences;
    [SerializeField]
    private Sound[] emotesSFXs;
    [SerializeField]
    private Sound[] riftSFX;
    [SerializeField]
    private Sound[] riftAmbiences;
    [SerializeField]
    private Sound[] riftMusics;
    [SerializeField]
    private Sound[] teamBattlesSFX;
    [SerializeField]
    private Sound[] teamBattlesMusics;
    [SerializeField]
    private Sound[] weathers;

    /// <summary>
    /// The order follows the Concat chain, from general effects through emotes, rift and KO sounds
    /// to team battle sounds. Fight KO clips count as effects here, while fight ambiences go to
    /// GetAmbiences.
    /// </summary>
    public Sound[] GetSFXs()
    {
        return sfxs.Concat(emotesSFXs).Concat(riftSFX).Concat(fightKOs).Concat(teamBattlesSFX).ToArray();
    }
    public Sound[] GetMusics()
    {
        return musics.Concat(roundMusics).Concat(riftMusics).Concat(teamBattlesMusics).ToArray();
    }
    public Sound[] GetAmbiences()
    {
        return ambiences.Concat(riftAmbiences).Concat(fightAmbiences).ToArray();
    }
    public Sound[] GetWeathers()
    {
        // ToArray returns a copy, so callers cannot change the serialized array.
        return weathers.ToArray();
    }
    public Sound[] GetWeatherAmbiences()
    {
        return null;
    }
}
