/*
 * Builds the scene around the current rift stage: its environment prefab and lighting, ambience
 * sound, weather effect and a looping background music coroutine. Refresh applies these in order
 * and starts the music coroutine only when isMusicSpawnActive is false, so repeated refreshes do
 * not stack music loops. Each refresh destroys the previous environment and turns all weather
 * objects off before enabling the one for the stage. StartMusicSpawn and StopMusicSpawn share
 * isMusicSpawnActive and the stored coroutine handle, and the coroutine's loop reads the same flag
 * to know when to end.
 */
using UnityEngine;
using System.Collections;

public class RiftArenaUI : MonoBehaviour
{
    [SerializeField] private Transform environmentLayout = null;
    /// <summary>
    /// RefreshWeather uses indices 0 to 9 for WIND through RADIOACTIVITY, so the array needs at
    /// least ten entries in that order.
    /// </summary>
    [SerializeField] private GameObject[] weathers = null;

    private RiftEnvironmentsDB.RiftEnvironment currentEnvironment;

    /// <summary>
    /// Set by StartMusicSpawn, cleared by StopMusicSpawn, and checked on each pass of the music
    /// loop.
    /// </summary>
    private bool isMusicSpawnActive = false;
    private Coroutine musicSpawnCr = null;

    public void Refresh()
    {
        RefreshEnvironment();
        RefreshAmbience();
        if (isMusicSpawnActive == false)
        {
            StartMusicSpawn();
        }
        RefreshWeather();
    }
    private void RefreshEnvironment()
    {
        // Clearing comes before the game-over check, so on GAMEOVER the layout ends up empty and
        // no new environment is spawned.
        ClearEnvironments();
        if (RiftMng.Instance.CurrentRift.Step == RiftConfig.STEP.GAMEOVER)
        {
            return;
        }

        currentEnvironment = RiftEnvironmentsMng.Instance.GetEnvironment(RiftMng.Instance.CurrentRift.Stage);
        GameObject prefab = Instantiate(RiftEnvironmentsMng.Instance.GetEnvironmentPrefab(currentEnvironment), environmentLayout, false);

        // Hide depending on the day time
        Transform day = prefab.transform.Find("Lighting Variation/Directional Day");
        Transform night = prefab.transform.Find("Lighting Variation/Directional Night");
        // Lighting is only toggled when both child paths exist; otherwise the prefab keeps its own
        // lighting state.
        if (day != null && night != null)
        {
            if (DaytimeMng.Instance.IsDay())
            {
                day.gameObject.SetActive(true);
                night.gameObject.SetActive(false);
            }
            else
            {
                day.gameObject.SetActive(false);
                night.gameObject.SetActive(true);
            }
        }

        // Hide/Show cards if stations
        if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.FIRECAMP ||
            RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.SHIELD_FACTORY ||
            RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.TRAINING)
        {
            // For fire camp, shield factory and training stages, the cards are set in a circle and
            // the middle zone is hidden after a 0.1 second delay.
            LeanTween.delayedCall(0.1f, () => {

                RiftScene.Instance.SetPlayerCardsInCircle();
                RiftScene.Instance.MiddleInfosInRiftUI.HideMiddleZone();
            });
        }
        else
        {
            // For other stages, cards are only moved back and the middle zone shown if they are
            // currently in the circle.
            if (RiftScene.Instance.ArePlayerCardsInCircle)
            {
                RiftScene.Instance.SetPlayerCardsBackToNormal();
                RiftScene.Instance.MiddleInfosInRiftUI.ShowMiddleZone(false);
            }
        }
    }
    private void RefreshAmbience()
    {
        // NORMAL, MIRROR, FIRECAMP and LEADER each have a fixed ambience; VARIABLE stages choose
        // by environment, with UNKNOWN mapped to the dominion ambience and unlisted environments
        // to the default; any other stage type gets the default.
        if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.NORMAL)
        {
            SoundMng.Instance.PlayAmbience("rift_ambient_bangers");
        }
        else if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.MIRROR)
        {
            SoundMng.Instance.PlayAmbience("rift_ambient_mirror");
        }
        else if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.FIRECAMP)
        {
            SoundMng.Instance.PlayAmbience("rift_ambient_firecamp");
        }
        else if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.LEADER)
        {
            SoundMng.Instance.PlayAmbience("rift_ambient_leader");
        }
        else if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.VARIABLE)
        {
            switch (RiftMng.Instance.CurrentRift.Stage.GetEnvironment())
            {
                case RiftConfig.ENVIRONMENT.UNKNOWN: SoundMng.Instance.PlayAmbience("rift_ambient_dominion"); break;
                case RiftConfig.ENVIRONMENT.GHEIST: SoundMng.Instance.PlayAmbience("rift_ambient_gheist"); break;
                case RiftConfig.ENVIRONMENT.RAPTORS: SoundMng.Instance.PlayAmbience("rift_ambient_raptors"); break;
                case RiftConfig.ENVIRONMENT.PIRANAS: SoundMng.Instance.PlayAmbience("rift_ambient_piranas"); break;
                case RiftConfig.ENVIRONMENT.VORTEX: SoundMng.Instance.PlayAmbience("rift_ambient_vortex"); break;
                case RiftConfig.ENVIRONMENT.FROZN: SoundMng.Instance.PlayAmbience("rift_ambient_frozn"); break;
                case RiftConfig.ENVIRONMENT.ALL_STARS: SoundMng.Instance.PlayAmbience("rift_ambient_allstars"); break;
                case RiftConfig.ENVIRONMENT.FREAKS: SoundMng.Instance.PlayAmbience("rift_ambient_freaks"); break;
                case RiftConfig.ENVIRONMENT.GHOSTOWN: SoundMng.Instance.PlayAmbience("rift_ambient_ghostown"); break;
                default: SoundMng.Instance.PlayAmbience("rift_ambient_default"); break;
            }
        }
        else
        {
            SoundMng.Instance.PlayAmbience("rift_ambient_default");
        }
    }
    private void RefreshWeather()
    {
        DisableWeathers();

        // Weather values without a case fall to default, leaving every weather object disabled by
        // the earlier DisableWeathers call.
        switch (RiftMng.Instance.CurrentRift.Stage.GetWeather())
        {
            case RiftConfig.WEATHER.WIND: weathers[0].SetActive(true); break;
            case RiftConfig.WEATHER.FOG: weathers[1].SetActive(true); break;
            case RiftConfig.WEATHER.BLIZZARD: weathers[2].SetActive(true); break;
            case RiftConfig.WEATHER.RAIN: weathers[3].SetActive(true); break;
            case RiftConfig.WEATHER.STORM: weathers[4].SetActive(true); break;
            case RiftConfig.WEATHER.SANDSTORM: weathers[5].SetActive(true); break;
            case RiftConfig.WEATHER.MAGNETIC_STORM: weathers[6].SetActive(true); break;
            case RiftConfig.WEATHER.ASH_CLOUDS: weathers[7].SetActive(true); break;
            case RiftConfig.WEATHER.AURORA_BOREALIS: weathers[8].SetActive(true); break;
            case RiftConfig.WEATHER.RADIOACTIVITY: weathers[9].SetActive(true); break;
            default: break;
        }
    }

    public void ClearEnvironments()
    {
        // Unity's Destroy removes the objects at the end of the frame, so they still exist until
        // then.
        foreach (Transform child in environmentLayout)
        {
            Destroy(child.gameObject);
        }
    }
    public void DisableWeathers()
    {
        foreach (GameObject tmpWeather in weathers)
        {
            tmpWeather.SetActive(false);
        }
    }

    public void StartMusicSpawn()
    {
        isMusicSpawnActive = true;
        // The handle is kept in musicSpawnCr so StopMusicSpawn can stop this exact coroutine.
        Coroutines.SecureStart(MusicSpawn(), ref musicSpawnCr);
    }
    public void StopMusicSpawn()
    {
        Coroutines.SecureStop(ref musicSpawnCr);
        isMusicSpawnActive = false;
    }
    private IEnumerator MusicSpawn()
    {
        // The loop ends once the flag is cleared, the component is destroyed (Unity's overloaded
        // null check) or the object is inactive in the hierarchy.
        while (isMusicSpawnActive &&
            this != null && this.gameObject != null && this.gameObject.activeInHierarchy)
        {
            // Waits up to 30 random pauses of 1 to 6 seconds (about 30 to 180 seconds), checking
            // before each pause and leaving at once when CurrentRiftMusicIndex is above zero.
            for (int i = 0; i < 30; i++)
            {
                if (SettingsMng.Instance.CurrentRiftMusicIndex > 0)
                {
                    break;
                }

                yield return new WaitForSeconds(Random.Range(1f, 6f));
            }

            // Arcade room and arcade inside stages play the classic arcade track and the white
            // room plays the boss track; on other stages a 50% roll comes first, and every
            // remaining branch requests the same "rift_music_random_*" key.
            if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.ARCADE_ROOM ||
                RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.ARCADE_INSIDE)
            {
                SoundMng.Instance.PlayMusic("rift_music_arcade_classic");
            }
            else if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.ARCADE_WHITEROOM)
            {
                SoundMng.Instance.PlayMusic("rift_music_arcade_boss");
            }
            else if (Random.Range(0, 100) < 50)
            {
                SoundMng.Instance.PlayMusic("rift_music_random_*");
            }
            else if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.FIRECAMP)
            {
                SoundMng.Instance.PlayMusic("rift_music_random_*");
            }
            else if (RiftMng.Instance.CurrentRift.Stage.GetStageType() == RiftConfig.STAGE.VARIABLE)
            {
                switch (RiftMng.Instance.CurrentRift.Stage.GetEnvironment())
                {
                    case RiftConfig.ENVIRONMENT.UNKNOWN:
                        SoundMng.Instance.PlayMusic("rift_music_random_*"); break;
                    case RiftConfig.ENVIRONMENT.GHEIST:
                        SoundMng.Instance.PlayMusic("rift_music_random_*"); break;
                    case RiftConfig.ENVIRONMENT.RAPTORS:
                        SoundMng.Instance.PlayMusic("rift_music_random_*"); break;
                    case RiftConfig.ENVIRONMENT.PIRANAS:
                        SoundMng.Instance.PlayMusic("rift_music_random_*"); break;
                    default:
                        SoundMng.Instance.PlayMusic("rift_music_random_*"); break;
                }
            }
            else
            {
                SoundMng.Instance.PlayMusic("rift_music_random_*");
            }

            // Stops the track 3 seconds before its end, then pauses 5 seconds: a 120 second track
            // waits 117 seconds, and a track of 3 seconds or less does not wait before stopping.
            yield return new WaitForSeconds(SoundMng.Instance.GetMusicLength() > 3f ? SoundMng.Instance.GetMusicLength() - 3f : 0f);
            SoundMng.Instance.StopMusic();
            yield return new WaitForSeconds(5f);
        }
    }
}
