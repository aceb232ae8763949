/*
 * Lets the player change their avatar picture and avatar frame from a popup. Show opens the popup,
 * makes the large avatar open a file picker, loads the current picture and builds one clickable
 * preview per available frame. A chosen file is base64-encoded and sent with "general.setPicture";
 * on success the player is reloaded and the popup, profile and home avatars are refreshed and the
 * frame previews rebuilt. Clicking a preview sends "general.setAvatarFrame" and reloads the
 * player. Every step reads the shared PlayerMng.Instance.Player, so refreshes must run after a
 * reload finishes.
 */
using System.Collections.Generic;
using SFB;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     AvatarPopup View
/// </summary>
public class AvatarPopupView : MonoBehaviour
{
    /// <summary>
    ///     The instance
    /// </summary>
    public static AvatarPopupView Instance;
    
    // ==========================================
    // HEADER ELEMENTS
    // ==========================================
    [SerializeField] private MotionPopup motionPopup;
    
    [SerializeField] private AvatarPrefab avatarPrefab;
    [SerializeField] private GameObject avatarPrefabInstantiate;
    [SerializeField] private Transform avatarsLayout;
    
    // ==========================================
    // INITIALIZATION
    // ==========================================
    /// <summary>
    ///     Constructor
    /// </summary>
    public AvatarPopupView()
    {
        // Set when the component is constructed, so the static field points to the most recently
        // created view.
        Instance = this;
    }
    
    // ==========================================
    // VIEW CONFIG
    // ==========================================
    /// <summary>
    ///     Show the Popup Screen
    /// </summary>
    public void Show()
    {
        motionPopup.Show();
        // Clicking the large avatar opens the file picker through OnUploadAvatar.
        avatarPrefab.SetOnClick(OnUploadAvatar);
        Refresh();
        // DisplayAvatarBorders clears the layout first, so calling Show repeatedly does not add
        // duplicate previews.
        DisplayAvatarBorders();
    }

    private void Refresh()
    {
        ImageAPI.LoadImage(gameObject, PlayerMng.Instance.Player.PictureURL, avatarPrefab.AvatarImg, null, true);
        avatarPrefab.SetPlayer(PlayerMng.Instance.Player);
    }

    private void RefreshOtherAvatarPrefabs()
    {
        // Only views that are currently active and enabled get the new picture and frame.
        if (PopupsMng.Instance.ProfileView.isActiveAndEnabled)
        {
            ImageAPI.LoadImage(gameObject, PlayerMng.Instance.Player.PictureURL, PopupsMng.Instance.ProfileView.AvatarPrefab.AvatarImg, null, true);
            PopupsMng.Instance.ProfileView.AvatarPrefab.SetPlayer(PlayerMng.Instance.Player);
        }

        if (HomeScene.Instance.HomeView.isActiveAndEnabled)
        {
            ImageAPI.LoadImage(gameObject, PlayerMng.Instance.Player.PictureURL, HomeScene.Instance.HomeView.PlayerAvatarPrefab.AvatarImg, null, true);
            HomeScene.Instance.HomeView.PlayerAvatarPrefab.SetPlayer(PlayerMng.Instance.Player);
        }
    }

    /// <summary>
    ///     Hide the Popup Screen
    /// </summary>
    public void Hide()
    {
        motionPopup.Hide(null);
    }
        
    // ==========================================
    // NEW AVATAR
    // ==========================================
    public void OnUploadAvatar()
    {
        ExtensionFilter[] extensions = {
            new ExtensionFilter("Image Files", "png", "jpg", "jpeg", "gif")
        };

        // The final false allows only one file; a cancelled dialog gives null or an empty array,
        // and nothing is uploaded.
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Open File", "", extensions, false);
        if (paths == null || paths.Length < 1)
            return;
        
        OnAvatarSelected(paths[0]);
    }
    
    private void OnAvatarSelected(string path)
    {
        if (path == null || path.Equals(""))
            return;
        
        // GetExtension keeps the dot and Contains is case-sensitive, so "a.gif" takes this branch
        // while "a.GIF" takes the JPG branch.
        if (System.IO.Path.GetExtension(path).Contains(".gif"))
        {
            // GIF files are sent as their raw bytes, not re-encoded.
            var base64 = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(path));
            _ = API.DoSingleApiCall(new APICall("general.setPicture",
                new Dictionary<string, object> { { "fileInBase64", base64 }, { "extension", "gif" } },
                OnAvatarUploaded, null, false));
        }
        else
        {
            // Other formats are loaded with a 120 px size cap and left readable, which EncodeToJPG
            // needs, then sent as JPG.
            var base64 = System.Convert.ToBase64String(
                NativeGallery.LoadImageAtPath(path, 120, false, true, false).EncodeToJPG());
            _ = API.DoSingleApiCall(new APICall("general.setPicture",
                new Dictionary<string, object> { { "fileInBase64", base64 }, { "extension", "jpg" } },
                OnAvatarUploaded, null, false));
        }
    }
    
    /// <summary>
    ///     Method called when a new avatar is uploaded
    /// </summary>
    /// <param name="data">Object with the API return data</param>
    /// <param name="errors">Object with the API error data</param>
    private void OnAvatarUploaded(Data data, ErrorsData errors)
    {
        // On error only the first message is shown and the player is not reloaded.
        if (errors != null && errors.HasErrors())
        {
            GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            return;
        }
        
        // The refresh runs in the callback so it sees the reloaded player's new PictureURL.
        PlayerMng.Instance.LoadPlayer(gameObject, () =>
        {
            Refresh();
            RefreshOtherAvatarPrefabs();
            DisplayAvatarBorders();
        }, true);
    }
    
    // ==========================================
    // AVATAR FRAMES
    // ==========================================
    /// <summary>
    ///     Clears all the displayed avatar borders
    /// </summary>
    private void ClearAvatarBorders()
    {
        // Destroy takes effect later in the frame, so the children can be destroyed while
        // iterating them.
        foreach (Transform t in avatarsLayout)
            Destroy(t.gameObject);
    }

    /// <summary>
    ///     Display all the available avatar borders
    /// </summary>
    private void DisplayAvatarBorders()
    {
        ClearAvatarBorders();
        
        foreach (var border in PlayerMng.Instance.Player.AvailableAvatarFrames)
        {
            // With false, each preview keeps its local layout values under avatarsLayout instead
            // of its world position.
            AvatarPrefab avatar = Instantiate(avatarPrefabInstantiate, avatarsLayout, false).GetComponent<AvatarPrefab>();
            avatar.ForceBorder(border);
            ImageAPI.LoadImage(avatar.gameObject, PlayerMng.Instance.Player.PictureURL, avatar.AvatarImg, null, true);
            // Each iteration has its own border variable, so each preview's click sets the frame
            // it displays.
            avatar.SetOnClick(() =>
            {
                SetBorder(border);
            });
        }
    }
    
    /// <summary>
    ///     Set the border based on its name
    /// </summary>
    /// <param name="b">Border name</param>
    private void SetBorder(string b)
    {
        // The player is reloaded even after an error is shown, so the avatars match the server
        // either way; the frame previews are not rebuilt here.
        _ = API.DoSingleApiCall(new APICall("general.setAvatarFrame",
            new Dictionary<string, object> { { "avatarFrame", b } },
            (data, errors) =>
            {
                if (errors != null && errors.HasErrors())
                    GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                
                PlayerMng.Instance.LoadPlayer(gameObject, () =>
                {
                    Refresh();
                    RefreshOtherAvatarPrefabs();
                }, false);
            }, null, false));
    }
}
