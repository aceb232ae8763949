/*
 * Draws an avatar's border from a frame name, which is either the player's stored frame or a name
 * forced by the caller. RefreshBorder turns that name into one of two things: an animated sprite
 * sheet taken from CommonAssetsMng, with or without shine particles, or a static border sprite.
 * The local player's border is refreshed each time the object is enabled. Instances flagged as
 * another player's avatar skip that step and rely on SetPlayer. Clicks go to whatever action
 * SetOnClick stored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;

public class AvatarPrefab : MonoBehaviour
{
    #region Components
    [Header("Components")]
    [SerializeField] private Image borderImg = null;
    [SerializeField] private Image avatarImg = null;
    [SerializeField] private PlaySpriteSheet animatedBorderImg = null;

    [Header("Border Sprites")]
    [SerializeField] private Sprite baseBorderSprite = null;
    [SerializeField] private Sprite purpleBorderSprite = null;

    [Header("Shine")]
    [SerializeField] private GameObject shineParticles = null;

    [Header("Is other player")]
    [SerializeField] private bool isOtherPlayer = false;
    #endregion
    #region Variables
    private System.Action onClick;
    /// <summary>
    /// The names that have an animated-border case in RefreshBorder; "legend", which gets a static
    /// purple sprite there, is not among them.
    /// </summary>
    public static List<string> AVAILABLE_FRAMES = new List<string>() { "divinity", "eternal", "supreme", "absolute", "ultimate", "overlord", "transcendant", "cosmic", "infinite", "immortal", "lvl1000" };
    #endregion
    #region Accessors
    public Image AvatarImg { get { return avatarImg; } }
    #endregion

    private void OnEnable()
    {
        if (!isOtherPlayer) {
            RefreshBorder(PlayerMng.Instance.Player);
        }
    }

    public void SetPlayer(Player p)
    {
        RefreshBorder(p);
    }

    /// <summary>
    /// The local player is still passed so that a forced "best" can be resolved through that
    /// player's GetBestFrame.
    /// </summary>
    public void ForceBorder(string border) {
        RefreshBorder(PlayerMng.Instance.Player, border);
    }

    private void RefreshBorder(Player player, string forcedBorder = null)
    {
        // Both border images start hidden so that only the one chosen below ends up visible.
        animatedBorderImg.gameObject.SetActive(false);
        borderImg.gameObject.SetActive(false);
        // Only the player's stored frame is lowercased. A forced name must already be in lower
        // case to match a case, so a forced "Divinity" falls through to the default base border.
        string frame = forcedBorder.IsNullOrEmpty() ? player.AvatarFrame.ToLower() : forcedBorder;
        if (frame.Equals("best")) {
            frame = player.GetBestFrame();
        }

        switch (frame) {
            case "divinity":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.divinityBorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(false);
                break;
            case "eternal":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.eternalBorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(false);
                break;
            case "supreme":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.supremeBorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(false);
                break;
            case "absolute":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.absoluteBorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(false);
                break;
            case "ultimate":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.ultimateBorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(false);
                break;
            // These four frame names share one sprite sheet and, like immortal, turn on the shine
            // particles.
            case "overlord":
            case "transcendant":
            case "cosmic":
            case "infinite":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.overniteBorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(true);
                break;
            case "immortal":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.immortalBorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(true);
                break;
            case "lvl1000":
                animatedBorderImg.Sprites = CommonAssetsMng.Instance.lvl1000BorderSprites;
                animatedBorderImg.gameObject.SetActive(true);
                shineParticles.SetActive(false);
                break;
            case "legend":
                borderImg.gameObject.SetActive(true);
                borderImg.sprite = purpleBorderSprite;
                shineParticles.SetActive(false);
                break;
            // Any name without a case, including an empty stored frame, gets the plain base
            // border.
            default:
                borderImg.gameObject.SetActive(true);
                borderImg.sprite = baseBorderSprite;
                shineParticles.SetActive(false);
                break;
        }
    }
   
    public void SetOnClick(System.Action click)
    {
        onClick = click;
    }

    public void OnClick()
    {
        // Does nothing until SetOnClick has stored an action.
        if (onClick != null) onClick();
    }
}
