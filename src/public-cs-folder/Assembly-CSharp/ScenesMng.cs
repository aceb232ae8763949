/*
 * Switches between the login, home, fight and rift scenes. Each public Show method sets the
 * settings buttons' visibility and calls ShowScene. ShowScene ignores a repeat of the current
 * scene unless forced, stops the music and plays a fight cue when needed. It then runs a stylized
 * transition; inside the transition callback it optionally reloads the player before starting an
 * async load. When the load finishes, LoadScene closes the transition, re-checks camera
 * attachments and reapplies settings.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

public class ScenesMng : MonoBehaviour
{
    /// <summary>
    /// Returns the last requested scene, which is recorded before the transition and load finish,
    /// so it can name a scene that is still loading.
    /// </summary>
    public string CurrentScene
    {
        get { return oldScene; }
    }

    /// <summary>
    /// Starts empty, so the first ShowScene call is never treated as a repeat.
    /// </summary>
    private string oldScene = "";

    public static ScenesMng Instance;

    /// <summary>
    /// Passed by ref to Coroutines.SecureStart for every load, so one handle tracks the current
    /// load coroutine.
    /// </summary>
    private Coroutine loadSceneCr;

    public ScenesMng()
    {
        Instance = this;
    }

    public void ShowLogin()
    {
        SettingsButtonsView.Instance.Hide();
        // dontUpdatePlayer is true here, so opening the login scene never reloads the player.
        ShowScene("Login", false, true);
    }

    public void ShowHome()
    {
        SettingsButtonsView.Instance.Show();
        ShowScene("Home");
    }

    public void ShowFight(bool force = false)
    {
        SettingsButtonsView.Instance.Show();
        ShowScene("Fight", force);
    }

    public void ShowRift()
    {
        SettingsButtonsView.Instance.Show();
        ShowScene("Rift");
    }

    private void ShowScene(string scene, bool force = false, bool dontUpdatePlayer = false)
    {
        // Repeating the current scene is a no-op unless force is set; ShowFight exposes force so a
        // fight can be reloaded in place.
        if (scene == oldScene && !force)
        {
            return;
        }

        SoundMng.Instance.StopMusic(true);

        // The cue depends on team state: the team-battle sound plays only when the current team
        // exists and has a TeamBattle, and the matchmaking sound plays otherwise.
        if (scene == "Fight")
        {
            if (TeamBattleMng.Instance.CurrentTeam != null && TeamBattleMng.Instance.CurrentTeam.TeamBattle != null)
            {
                SoundMng.Instance.PlaySFX("teambattles_vs");
            }
            else
            {
                SoundMng.Instance.PlaySFX("matchmaking_found_*");
            }
        }

        // Recorded before the transition starts, so a second request for the same scene made
        // during loading is skipped.
        oldScene = scene;

        TransitionView.Instance.ShowStylizedTransition(gameObject, () =>
        {
            // The player is reloaded only when one is already loaded and the caller allowed it;
            // loading the scene waits for LoadPlayer's callback.
            if (PlayerMng.Instance != null && PlayerMng.Instance.Player != null && !dontUpdatePlayer)
            {
                PlayerMng.Instance.LoadPlayer(gameObject, () =>
                {
                    Coroutines.SecureStart(LoadScene(scene), ref loadSceneCr);
                });
            }
            else
            {
                Coroutines.SecureStart(LoadScene(scene), ref loadSceneCr);
            }
        }, true);
    }

    private IEnumerator LoadScene(string scene)
    {
        var asyncLoader = SceneManager.LoadSceneAsync(scene);
        // Polls the async operation once per frame until the new scene is fully loaded, then runs
        // the post-load steps.
        while (!asyncLoader.isDone)
        {
            yield return null;
        }

        // These steps need the new scene's objects, which is why they come only after isDone.
        TransitionView.Instance.CloseStylizedTransition();
        RefreshScripts();
        SettingsMng.Instance.ApplySettingsToScene();
    }

    private void RefreshScripts()
    {
        // The true argument includes inactive objects, so cameras on disabled objects are
        // re-checked too.
        var attachedCameras = FindObjectsOfType<AttachCamera>(true);

        foreach (var attachCamera in attachedCameras)
        {
            attachCamera.CheckAttachedCamera();
        }
    }
}
