/*
 * Drives the player profile screen: a left info panel plus three tabbed panels (informations,
 * grade, settings) that slide in, with handlers for editing bio, email, username, password,
 * avatar, avatar frame, two-factor authentication and external account links. ShowPlayerProfile
 * opens the view and asks PlayerMng to load the profile, and only that load's callback runs
 * Refresh, which fills the labels, builds the clan carousel and starts the 2FA, account-linking
 * and avatar-frame refreshes. Edits go through API.DoSingleApiCall or PlayerMng, often after a
 * chain of GenericPopupView and TWOFACodeInputView prompts, and on success patch the cached player
 * and the matching labels. In the grade tab, the scroll callbacks and Update share
 * nearestClanTransform, forceScroll and gradeScrollDragged, and Update eases the carousel toward
 * the chosen clan each frame. OnDisable tears the carousel down so the next Refresh can rebuild
 * it.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ProfileView : MonoBehaviour
{
    [Header("Left Infos")] [SerializeField] private TextMeshProUGUI playerName;
    [SerializeField] private TextMeshProUGUI gradeText;
    [SerializeField] private TextMeshProUGUI gradeDetailsText;
    [SerializeField] private TextMeshProUGUI playerSeasonLevel;
    /// <summary>
    /// Shows the player's picture; Refresh and RefreshAvatarPrefabs load into its AvatarImg, and
    /// ShowPlayerProfile makes a click on it open the avatar upload flow.
    /// </summary>
    [SerializeField] private AvatarPrefab avatarPrefab;
    /// <summary>
    /// Shown only when CertificationLevel is 3 or more, with a sprite loaded per level.
    /// </summary>
    [SerializeField] private Image playerStatusImg;
    /// <summary>
    /// Shown when CertificationLevel is 2 or more, so a level-2 player gets this image but not the
    /// status image.
    /// </summary>
    [SerializeField] private Image playerCertificationImg;
    /// <summary>
    /// Shows the player ID as "#" plus the ID; OnIDBtn swaps it to a "Copied" message for two
    /// seconds.
    /// </summary>
    [SerializeField] private TextMeshProUGUI idText;

    [Header("Middle infos")] [SerializeField]
    private TextMeshProUGUI collectionValue;

    [SerializeField] private TextMeshProUGUI collectionPercent;
    [SerializeField] private TextMeshProUGUI playerLevel;
    [SerializeField] private TextMeshProUGUI bioText;
    [SerializeField] private TextMeshProUGUI emailText;
    [SerializeField] private TextMeshProUGUI usernameText;

    [SerializeField] private TextMeshProUGUI avatarFrameText;

    /// <summary>
    /// Visible only while GameMng's ClientParameters.IsYearlyRecapTime is true, as set in Refresh.
    /// </summary>
    [SerializeField] private Button yearlyRecapButton;

    /// <summary>
    /// Slides in horizontally when the view opens and slides back out in OnBack.
    /// </summary>
    [Header("Groups")] [SerializeField] private GameObject leftGroup;
    /// <summary>
    /// Shown while the grade or settings tab is open and hidden on the informations tab.
    /// </summary>
    [SerializeField] private GameObject backToInformations;
    [SerializeField] private GameObject informationsGroup;
    [SerializeField] private GameObject gradeGroup;
    /// <summary>
    /// Shown only while the grade tab is open, to mark its button as selected.
    /// </summary>
    [SerializeField] private GameObject gradeHighlightBtn;
    [SerializeField] private GameObject settingsGroup;
    /// <summary>
    /// Shown only while the settings tab is open, to mark its button as selected.
    /// </summary>
    [SerializeField] private GameObject settingsHighlightBtn;

    [Header("Grade group")] [SerializeField]
    private ScrollRect gradeClansScroll;

    [SerializeField] private TextMeshProUGUI gradeCollectionPercent;
    [SerializeField] private TextMeshProUGUI bigGradeText;
    [SerializeField] private TextMeshProUGUI nextGradePercent;
    [SerializeField] private Image gradeGauge;
    /// <summary>
    /// Re-initialised in Refresh after the clan entries are created, and cleared in OnDisable.
    /// </summary>
    [SerializeField] private UI_InfiniteScroll infiniteScroll;
    /// <summary>
    /// Parent of one instantiated clanInScrollSnapPrefab per clan; its grandparent's screen
    /// position is the point SetGradeClansBigOrSmall measures distances from.
    /// </summary>
    [SerializeField] private Transform gradeClansLayout;
    [SerializeField] private GameObject clanInScrollSnapPrefab;

    [Header("Settings group")] [SerializeField]
    private TextMeshProUGUI phoneText;

    [SerializeField] private GameObject enable2FAButton;
    [SerializeField] private GameObject disable2FAButton;
    [SerializeField] private TextMeshProUGUI facebookLinkText;
    [SerializeField] private TextMeshProUGUI appleLinkText;
    [SerializeField] private TextMeshProUGUI googleLinkText;
    [SerializeField] private TextMeshProUGUI steamLinkText;

    [Header("Setup Group")] [SerializeField]
    private TextMeshProUGUI setup2FAText;

    [SerializeField] private GameObject bioGroup;
    [SerializeField] private GameObject usernameGroup;
    /// <summary>
    /// This group and the three above it hold the editing controls; Refresh hides them and shows
    /// setupAccountGroup until the account is confirmed and has a password.
    /// </summary>
    [SerializeField] private GameObject borderSelectorGroup;
    [SerializeField] private GameObject avatarUploadBtn;
    [SerializeField] private GameObject setupAccountGroup;
    [SerializeField] private TextMeshProUGUI setupAccountContentText;

    public AvatarPrefab AvatarPrefab => avatarPrefab;

    /// <summary>
    /// Target clan entry that Update eases the grade carousel toward, and that OnClintCityMap reads
    /// the clan ID from.
    /// </summary>
    public Transform NearestClanTransform
    {
        get => nearestClanTransform;
        // Setting it from outside raises forceScroll, which keeps SetGradeClansBigOrSmall from
        // replacing this target until Update has centred it.
        set
        {
            nearestClanTransform = value;
            forceScroll = true;
        }
    }

    /// <summary>
    /// True between the begin and end drag events passed to OnGradeScrollDrag; while true, Update
    /// leaves the scroll position to the user.
    /// </summary>
    private bool gradeScrollDragged;
    /// <summary>
    /// Cleared by Update once the target is within the 0.1 dead band of the scroll centre.
    /// </summary>
    private bool forceScroll;
    private Transform nearestClanTransform;
    /// <summary>
    /// Profile being shown, set by ShowPlayerProfile before the profile load starts; Refresh, the
    /// setup text and most handlers read it.
    /// </summary>
    private Player player;

    /// <summary>
    /// Filled by the season callback in Refresh; OnSeasonLevel does nothing while it is still null.
    /// </summary>
    private MissionSeason currentSeason;
    private SeasonPlayer currentSeasonPlayer;

    /// <summary>
    /// Guards OnBack against a second close while the 0.15 second close tween is still running.
    /// </summary>
    private bool isBacking;

    /// <summary>
    /// Runs each frame while the grade tab is in the hierarchy, a target exists and the user is not
    /// dragging. The step grows with horizontal distance: a target 200 units right of the scroll
    /// centre adds 0.001 × 200 = 0.2 to the normalized position that frame, so motion slows as the
    /// target nears.
    /// </summary>
    public void Update()
    {
        if (gradeGroup.activeInHierarchy && nearestClanTransform != null && !gradeScrollDragged)
        {
            var distance = Mathf.Abs(nearestClanTransform.position.x - gradeClansScroll.transform.position.x);
            // Within 0.1 units either side of the centre nothing moves, which stops the carousel
            // oscillating around the target.
            if (nearestClanTransform.position.x > gradeClansScroll.transform.position.x + 0.1f)
            {
                gradeClansScroll.horizontalNormalizedPosition += 0.001f * distance;
            }
            else if (nearestClanTransform.position.x < gradeClansScroll.transform.position.x - 0.1f)
            {
                gradeClansScroll.horizontalNormalizedPosition -= 0.001f * distance;
            }
            else
            {
                forceScroll = false;
            }
        }
    }

    /// <summary>
    /// Re-queries linked accounts whenever the app regains focus, so an account linked on the web
    /// page that OnExternalAccountUnlink opens shows as linked on return.
    /// </summary>
    protected void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            RefreshAccountLinking();
        }
    }

    /// <summary>
    /// Destroys every clan entry so the next Refresh does not stack a second set onto the layout.
    /// </summary>
    public void OnDisable()
    {
        infiniteScroll.ClearItems();
        foreach (Transform t in gradeClansLayout)
            Destroy(t.gameObject);
    }

    /// <summary>
    /// Hooked to the carousel's drag begin and end events with true and false.
    /// </summary>
    public void OnGradeScrollDrag(bool begin)
    {
        gradeScrollDragged = begin;
    }

    /// <summary>
    /// Opens the view with the left panel placed off to the side and then tweened in, and resets to
    /// the informations tab. Refresh runs only once PlayerMng has loaded the profile, so labels
    /// keep their previous content until then.
    /// </summary>
    public void ShowPlayerProfile(Player p)
    {
        gameObject.SetActive(true);
        leftGroup.GetComponent<RectTransform>().anchoredPosition = new Vector2(-325, 0);
        TweenUtils.MoveAnchoredX(leftGroup.GetComponent<RectTransform>(), 325f, 0.33f);
        OnInformations();

        player = p;
        // Binds the avatar click before the load, so the upload flow is reachable while data is
        // still arriving.
        avatarPrefab.SetOnClick(OnEditAvatar);
        PlayerMng.Instance.LoadProfile(gameObject, player, () => { Refresh(); });
    }

    /// <summary>
    /// Fills the whole view from the player field and from PlayerMng, CardsDB, ClansMng and
    /// GradesConfig. A null player shows an error popup and closes the view instead.
    /// </summary>
    private void Refresh()
    {
        if (player == null)
        {
            GenericPopupView.Instance.Show(T._("Error"),
                T._("An unexpected error occured in the profile view, please try again."));
            OnBack();
            return;
        }

        // Starts an asynchronous load of the picture into the avatar image; the rest of the labels
        // are filled without waiting for it.
        ImageAPI.LoadImage(gameObject, player.PictureURL, avatarPrefab.AvatarImg, null, true);

        playerName.text = player.Name;
        playerStatusImg.gameObject.SetActive(player.CertificationLevel >= 3);
        if (player.CertificationLevel >= 3)
        {
            // The sprite path is built from the level, so level 4 loads "Certifications/4" from
            // Resources.
            playerStatusImg.sprite =
                Resources.Load<Sprite>("Certifications/" + player.CertificationLevel);
        }

        playerCertificationImg.gameObject.SetActive(player.CertificationLevel >= 2);

        // Unconfirmed accounts, or accounts without a password, lose the bio, username, frame and
        // upload controls and instead see the setup checklist built by RefreshSetupText.
        if (!player.IsConfirmed || !player.IsPasswordSet)
        {
            bioGroup.SetActive(false);
            usernameGroup.SetActive(false);
            borderSelectorGroup.SetActive(false);
            avatarUploadBtn.SetActive(false);
            setupAccountGroup.SetActive(true);
            RefreshSetupText();
        }
        else
        {
            bioGroup.SetActive(true);
            usernameGroup.SetActive(true);
            borderSelectorGroup.SetActive(true);
            avatarUploadBtn.SetActive(true);
            setupAccountGroup.SetActive(false);
        }

        bioText.text = player.Bio;
        emailText.text = player.Email;
        usernameText.text = player.Name;

        collectionValue.text = TextUtils.GetMoneyNumber(CardsDB.Instance.GetTotalCollectionValue(), 48f);
        // Distinct owned cards over total cards as a percentage with two decimals, so 150 owned
        // out of 600 gives "25.00%".
        collectionPercent.text =
            ((float)CardsDB.Instance.GetTotalOwnedDistinct() / (float)CardsDB.Instance.GetTotalCards() * 100f).ToString(
                "0.00") + "%";
        // Levels of 1000 and above get the TextUtils.ApplyHauserGlow styling; lower levels show
        // DisplayedLevel as is.
        playerLevel.text = player.LevelNumber >= 1000
            ? TextUtils.ApplyHauserGlow(player.DisplayedLevel)
            : player.DisplayedLevel;

        // Placeholder shown until the season callback returns; if it returns no season player, the
        // placeholder stays.
        playerSeasonLevel.text = T._("Season level:") + "<color=white> " + T._("Loading...") + "</color>";
        MissionsHandler.LoadSeasonInfos((season, seasonPlayer) =>
        {
            currentSeason = season;
            currentSeasonPlayer = seasonPlayer;
            if (seasonPlayer != null)
            {
                playerSeasonLevel.text = T._("Season level:") + "<color=white> " + currentSeasonPlayer.Level + "</color>";
            }
        });

        idText.text = "#" + player.ID;

        yearlyRecapButton.gameObject.SetActive(GameMng.Instance.ClientParameters.IsYearlyRecapTime);

        gradeText.text = player.Grade;
        gradeDetailsText.text = T._("Grade:") + " <color=white> " + player.Grade + "</color>";
        bigGradeText.text = player.Grade;
        // GradesConfig supplies the percentage needed for the rank after the current grade.
        nextGradePercent.text = GradesConfig.GetNextGradePercent(player.Grade) + "% " + T._("required for next rank");

        var ownedCards = CardsDB.Instance.GetTotalOwnedDistinct();
        // Same ratio as above, recomputed from ownedCards before it also feeds the gauge.
        collectionPercent.text =
            ((float)ownedCards / (float)CardsDB.Instance.GetTotalCards() * 100f).ToString("0.00") + "%";
        float percent = (float)ownedCards / (float)CardsDB.Instance.GetTotalCards();
        // Scales the fill down by 1.5 percent, so 50 percent ownership fills 0.5 − 0.0075 = 0.4925
        // and full ownership stops at 0.985.
        gradeGauge.fillAmount = percent - percent * 0.015f;

        // One carousel entry per clan, leaving out the clan with ID 0; OnDisable removes them
        // again.
        foreach (var clan in ClansMng.Instance.Clans)
        {
            if (clan.ID != 0)
                Instantiate<GameObject>(clanInScrollSnapPrefab, gradeClansLayout, false).GetComponent<ClanInGradePrefab>()
                    .SetClan(clan);
        }

        // Runs after the entries exist so the infinite scroll works on the full set of children.
        infiniteScroll.Init();

        // These three refresh the 2FA, account-linking and avatar-frame areas; the linking one
        // finishes asynchronously.
        Refresh2FAZone();
        RefreshAccountLinking();
        RefreshAvatarFrameText();
    }

    /// <summary>
    /// Scroll value-changed handler; the highlighted clan is recomputed as the carousel moves.
    /// </summary>
    public void OnGradeClansScroll()
    {
        SetGradeClansBigOrSmall();
    }

    /// <summary>
    /// Builds the four-step checklist in setupAccountGroup; each finished step turns grey with a
    /// tick, unfinished ones show the instruction. Step 4 is labelled optional and does not affect
    /// whether Refresh shows the checklist.
    /// </summary>
    public void RefreshSetupText()
    {
        var txt = "You still have steps to complete to fully secure your account and access all of Urban Rivals features.";
        txt += "\n\n";
        txt += string.IsNullOrEmpty(player.Email) ? T._("1. Enter a valid Email address") : "<color=grey>" + T._("1. Email address ✔") + "</color>";
        txt += "\n\n";
        txt += !player.IsPasswordSet ? T._("2. Enter a password") : "<color=grey>" + T._("2. Password ✔") + "</color>";
        txt += "\n\n";
        txt += !player.IsConfirmed ? T._("3. Validate your email address to confirm your account and access all of Urban Rivals features.") : "<color=grey>" + T._("3. Email verified ✔") + "</color>";
        txt += "\n\n";
        txt += !player.Has2FA ? T._("4. (optional) To completely secure your account, we advise you to activate the two-factor authentication.") : "<color=grey>" + T._("4. Two-factor authentication enabled ✔") + "</color>";
        setupAccountContentText.text = txt;
    }

    /// <summary>
    /// Picks the child of gradeClansLayout nearest on screen to the layout's grandparent, enlarges
    /// it and shrinks the rest. The first child seeds the search and only a strictly smaller
    /// distance replaces it, so on a tie the earlier child wins. With no children the result is
    /// null, which stops Update.
    /// </summary>
    public void SetGradeClansBigOrSmall()
    {
        // The grandparent's screen position is the reference point that every entry is measured
        // against.
        var screenPos = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, gradeClansLayout.parent.parent.position);
        Transform nearestTransform = null;
        var nearestScreenPos = Vector3.zero;
        foreach (Transform clanT in gradeClansLayout)
        {
            if (nearestTransform == null)
            {
                nearestTransform = clanT;
                nearestScreenPos = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, nearestTransform.position);
            }
            else
            {
                var currentScreenPos = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, clanT.position);
                if (Vector3.Distance(screenPos, currentScreenPos) < Vector3.Distance(screenPos, nearestScreenPos))
                {
                    nearestTransform = clanT;
                    nearestScreenPos = RectTransformUtility.WorldToScreenPoint(CameraUI.Instance, nearestTransform.position);
                }
            }
        }

        // While forceScroll is set, the target given through NearestClanTransform is kept, though
        // sizes still follow the entry nearest the centre.
        if (!forceScroll)
            this.nearestClanTransform = nearestTransform;

        foreach (Transform clanT in gradeClansLayout)
        {
            if (clanT == nearestTransform)
            {
                clanT.GetComponent<ClanInGradePrefab>().SetBig();
            }
            else
            {
                clanT.GetComponent<ClanInGradePrefab>().SetSmall();
            }
        }
    }

    /// <summary>
    /// Closes the whole view when the informations tab is showing; from the grade or settings tab
    /// it only returns to informations.
    /// </summary>
    public void OnBack()
    {
        if (informationsGroup.activeSelf)
        {
            if (isBacking)
            {
                return;
            }

            isBacking = true;
            // Both panels slide out over 0.15 seconds, and the delayed call of the same length
            // deactivates the view after they finish.
            TweenUtils.MoveAnchoredX(leftGroup.GetComponent<RectTransform>(), -325f, 0.15f);
            LeanTween.moveLocalX(informationsGroup, 1000, 0.15f);
            LeanTween.delayedCall(0.15f, () =>
            {
                isBacking = false;
                // Refreshes the home view's avatar notification, but only while the home scene and
                // its view are live.
                if (HomeScene.Instance != null &&
                    HomeScene.Instance.HomeView.isActiveAndEnabled)
                {
                    HomeScene.Instance.HomeView.RefreshAvatarNotification();
                }

                gameObject.SetActive(false);
            });
        }
        else
        {
            // Highlight buttons and backToInformations are left as they are in this branch;
            // OnInformations is the path that resets them.
            informationsGroup.SetActive(true);
            gradeGroup.SetActive(false);
            settingsGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Click target that ShowPlayerProfile binds on the avatar; it starts the upload flow.
    /// </summary>
    public void OnEditAvatar()
    {
        OnUploadAvatar();
    }

    /// <summary>
    /// Prompts with the current bio prefilled and sends it through the general.setBio call. On
    /// success the cached player's bio and the label are updated; on error the first server message
    /// is shown and nothing changes.
    /// </summary>
    public void OnEditBiography()
    {
        GenericPopupView.Instance.Show(T._("Change biography"), T._("Enter your new biography"),
            PlayerMng.Instance.Player.Bio,
            (string newBio) =>
            {
                API.DoSingleApiCall(new APICall("general.setBio",
                    new System.Collections.Generic.Dictionary<string, object>() { { "bio", newBio } },
                    (Data data, ErrorsData errors) =>
                    {
                        if (errors != null && errors.HasErrors())
                        {
                            GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                        }
                        else
                        {
                            PlayerMng.Instance.Player.Bio = newBio;
                            bioText.text = player.Bio;
                            GenericPopupView.Instance.Show(T._("Success"), T._("Biography changed!"));
                        }
                    }));
            });
    }

    /// <summary>
    /// Three chained masked prompts collect the old password and the new one twice; a mismatch
    /// shows an error and stops before any request. The code view then gets two callbacks: the
    /// first sends the 2FA code with the passwords, the second sends the same request without it.
    /// </summary>
    public void OnEditPassword()
    {
        GenericPopupView.Instance.Show(T._("Change password"), T._("Enter your current password"), T._("Current password"),
            (string oldPass) =>
            {
                GenericPopupView.Instance.Show(T._("Change password"), T._("Enter your new password"),
                    T._("New password"),
                    (string newPass1) =>
                    {
                        GenericPopupView.Instance.Show(T._("Change password"), T._("Please confirm your new password"),
                            T._("New password"),
                            (string newPass2) =>
                            {
                                if (!newPass1.Equals(newPass2))
                                {
                                    GenericPopupView.Instance.Show(T._("Error"),
                                        T._("Your new password confirmation doesn't match, please try again"));
                                    return;
                                }

                                TWOFACodeInputView.Instance.Show((string code) =>
                                {
                                    API.DoSingleApiCall(new APICall("general.changePassword",
                                        new System.Collections.Generic.Dictionary<string, object>()
                                        {
                                            { "oldPassword", oldPass },
                                            { "newPassword", newPass1 },
                                            { "2FACode", code }
                                        }, (Data data, ErrorsData errors) =>
                                        {
                                            if (errors != null && errors.HasErrors())
                                            {
                                                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                                            }
                                            else
                                            {
                                                GenericPopupView.Instance.Show(T._("Success"), T._("Password changed!"));
                                                // Marks the password as set locally; the setup
                                                // checklist and edit groups change only on a later
                                                // Refresh.
                                                player.IsPasswordSet = true;
                                            }
                                        }));
                                }, () =>
                                {
                                    API.DoSingleApiCall(new APICall("general.changePassword",
                                        new System.Collections.Generic.Dictionary<string, object>()
                                        {
                                            { "oldPassword", oldPass },
                                            { "newPassword", newPass1 }
                                        }, (Data data, ErrorsData errors) =>
                                        {
                                            if (errors != null && errors.HasErrors())
                                            {
                                                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                                            }
                                            else
                                            {
                                                GenericPopupView.Instance.Show(T._("Success"), T._("Password changed!"));
                                                player.IsPasswordSet = true;
                                            }
                                        }));
                                });
                            },
                            maskInput: true);
                    },
                    maskInput: true);
            },
            maskInput: true);
    }

    /// <summary>
    /// Prompts with the current email prefilled, then goes through the code view. Its first
    /// callback sends the address with the 2FA code, the second without it, and both update the
    /// cached email and the label on success.
    /// </summary>
    public void OnEditMail()
    {
        GenericPopupView.Instance.Show(T._("Change Email"), T._("Enter your new email address"),
            PlayerMng.Instance.Player.Email,
            (string newMail) =>
            {
                TWOFACodeInputView.Instance.Show((string code) =>
                {
                    API.DoSingleApiCall(new APICall("general.setEmail",
                        new System.Collections.Generic.Dictionary<string, object>() { { "email", newMail },
                            { "2FACode", code } },
                        (Data data, ErrorsData errors) =>
                        {
                            if (errors != null && errors.HasErrors())
                            {
                                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                            }
                            else
                            {
                                PlayerMng.Instance.Player.Email = newMail;
                                emailText.text = player.Email;
                                GenericPopupView.Instance.Show(T._("Success"), T._("Email changed!"));
                            }
                        }));
                }, () =>
                {
                    API.DoSingleApiCall(new APICall("general.setEmail",
                        new System.Collections.Generic.Dictionary<string, object>() { { "email", newMail } },
                        (Data data, ErrorsData errors) =>
                        {
                            if (errors != null && errors.HasErrors())
                            {
                                GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                            }
                            else
                            {
                                PlayerMng.Instance.Player.Email = newMail;
                                emailText.text = player.Email;
                                GenericPopupView.Instance.Show(T._("Success"), T._("Email changed!"));
                            }
                        }));
                });
            });
    }

    /// <summary>
    /// Sends the new name through general.setLogin, then reloads the player from the server before
    /// copying the name into the profile labels and the home view. The success popup appears right
    /// away, while the labels change only when the reload callback runs.
    /// </summary>
    public void OnEditUsername()
    {
        GenericPopupView.Instance.Show(T._("Change username"), T._("Enter your new username"),
            PlayerMng.Instance.Player.Name,
            (string newName) =>
            {
                API.DoSingleApiCall(new APICall("general.setLogin",
                    new System.Collections.Generic.Dictionary<string, object>() { { "login", newName } },
                    (Data data, ErrorsData errors) =>
                    {
                        if (errors != null && errors.HasErrors())
                        {
                            GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                        }
                        else
                        {
                            PlayerMng.Instance.LoadPlayer(gameObject, () =>
                            {
                                playerName.text = PlayerMng.Instance.Player.Name;
                                usernameText.text = PlayerMng.Instance.Player.Name;
                                if (HomeScene.Instance.HomeView.isActiveAndEnabled)
                                {
                                    HomeScene.Instance.HomeView.PlayerName.text = PlayerMng.Instance.Player.Name;
                                }
                            }, true);
                            GenericPopupView.Instance.Show(T._("Success"), T._("Username changed!"));
                        }
                    }));
            });
    }

    public void OnRank()
    {
        GenericPopupView.Instance.Show(T._("Information"), T._("Coming soon"));
    }

    /// <summary>
    /// Opens the club list on the web when the player has no club, otherwise that club's page with
    /// its ID appended; both URLs carry the web login parameters.
    /// </summary>
    public void OnClub()
    {
        if (player.Club == null)
        {
            LinkURL.OpenURL("https://www.cardgame.example/clubs/list.php" + LinkURL.GetWebLoginParams());
        }
        else
        {
            LinkURL.OpenURL("https://www.cardgame.example/clubs/" + LinkURL.GetWebLoginParams() + "&id=" + player.Club.ID);
        }
    }

    /// <summary>
    /// Copies the numeric ID to the system clipboard and shows a confirmation in place of the ID,
    /// restored after two seconds by a LeanTween delayed call.
    /// </summary>
    public void OnIDBtn()
    {
        GUIUtility.systemCopyBuffer = player.ID.ToString() ?? "";
        idText.text = T._("Copied");
        LeanTween.delayedCall(2f, () => { idText.text = "ID #" + player.ID; });
    }

    /// <summary>
    /// Opens the map on the clan currently targeted in the carousel, falling back to 0 when there
    /// is none, the same argument the collection clicks pass.
    /// </summary>
    public void OnClintCityMap()
    {
        ClintCityMapView.Instance.Show(nearestClanTransform != null
            ? nearestClanTransform.GetComponent<ClanInGradePrefab>().Clan.ID
            : 0);
    }

    /// <summary>
    /// Logs out and hides the view at once; when a tab other than informations is open, OnBack only
    /// switches tabs, so the explicit deactivate is what closes the view in that case.
    /// </summary>
    public void OnLogout()
    {
        ServerMng.Instance.Logout();
        OnBack();
        gameObject.SetActive(false);
    }

    public void OnPlayerLevel()
    {
        PopupsMng.Instance.ShowLevelPopup(false);
    }

    /// <summary>
    /// Does nothing until the season data has arrived. Otherwise it shows the season popup and
    /// makes informations the only active tab, so the OnBack that follows takes its closing branch;
    /// then the home scene switches to missions.
    /// </summary>
    public void OnSeasonLevel()
    {
        if (currentSeason == null)
        {
            return;
        }

        SeasonLevelPopupView.Instance.Show(currentSeason, currentSeasonPlayer);
        informationsGroup.SetActive(true);
        gradeGroup.SetActive(false);
        settingsGroup.SetActive(false);
        OnBack();
        if (HomeScene.Instance != null)
        {
            HomeScene.Instance.OnMissions();
        }
    }

    public void OnFAQ()
    {
        // Opens the tooltip FAQ entry selected by this ID; OnFAQ2FA passes the same ID.
        GenericToolTipView.Instance.ShowFAQ(6);
    }

    public void OnRankFAQ()
    {
        GenericToolTipView.Instance.ShowFAQ(87);
    }

    public void OnSpot()
    {
        LinkURL.OpenURL("https://www.cardgame.example/" + LinkURL.GetWebLoginParams());
    }

    /// <summary>
    /// Shows the informations tab from local x 3000, easing it to 0 over 0.33 seconds, and hides
    /// the other tabs with their highlights and backToInformations.
    /// </summary>
    public void OnInformations()
    {
        informationsGroup.SetActive(true);
        informationsGroup.transform.localPosition = new Vector3(3000, 0, 0);
        LeanTween.moveLocalX(informationsGroup, 0, 0.33f).setEase(LeanTweenType.easeOutSine);
        gradeGroup.SetActive(false);
        gradeHighlightBtn.SetActive(false);
        settingsGroup.SetActive(false);
        settingsHighlightBtn.SetActive(false);
        backToInformations.SetActive(false);
    }

    /// <summary>
    /// Pressing the grade button while the grade tab is open goes back to informations instead.
    /// </summary>
    public void OnGrade()
    {
        if (gradeGroup.activeSelf)
        {
            OnInformations();
            return;
        }

        informationsGroup.SetActive(false);
        gradeGroup.SetActive(true);
        gradeGroup.transform.localPosition = new Vector3(3000, 0, 0);
        LeanTween.moveLocalX(gradeGroup, 0, 0.33f).setEase(LeanTweenType.easeOutSine);
        gradeHighlightBtn.SetActive(true);
        settingsGroup.SetActive(false);
        settingsHighlightBtn.SetActive(false);
        backToInformations.SetActive(true);
        // The highlight is computed 0.01 seconds later, once the tab is active and its entries
        // have screen positions.
        LeanTween.delayedCall(0.01f, SetGradeClansBigOrSmall);
    }

    /// <summary>
    /// Same toggle as OnGrade: pressing the settings button again returns to informations.
    /// </summary>
    public void OnSettings()
    {
        if (settingsGroup.activeSelf)
        {
            OnInformations();
            return;
        }

        informationsGroup.SetActive(false);
        gradeGroup.SetActive(false);
        gradeHighlightBtn.SetActive(false);
        settingsGroup.SetActive(true);
        settingsGroup.transform.localPosition = new Vector3(3000, 0, 0);
        LeanTween.moveLocalX(settingsGroup, 0, 0.33f).setEase(LeanTweenType.easeOutSine);
        settingsHighlightBtn.SetActive(true);
        backToInformations.SetActive(true);
    }

    /// <summary>
    /// Reads PlayerMng's current player rather than the player field, so it reflects a 2FA change
    /// made just before it is called. The phone number is shown only when 2FA is on, and exactly
    /// one of the enable and disable buttons is visible.
    /// </summary>
    public void Refresh2FAZone()
    {
        setup2FAText.text = PlayerMng.Instance.Player.Has2FA ? T._("Your account is properly secured ✔") : T._("(optional) Enable the two-factor authentication to secure your account");
        phoneText.text = PlayerMng.Instance.Player.Has2FA ? T._("Phone number") + " :<br><size=48>" +
                                                             PlayerMng.Instance.Player.Number + "</size>" :
            T._("Phone number") + " :<br><size=48>" + T._("Not set") + "</size>";
        enable2FAButton.SetActive(!PlayerMng.Instance.Player.Has2FA);
        disable2FAButton.SetActive(PlayerMng.Instance.Player.Has2FA);
    }

    /// <summary>
    /// The labels change only inside the callback, after PlayerMng has loaded the linked-account
    /// list; each provider reads "Unlink account" when its enum value is in that list.
    /// </summary>
    public void RefreshAccountLinking()
    {
        PlayerMng.Instance.LoadExternalAccounts(() =>
        {
            facebookLinkText.text = PlayerMng.Instance.ExternalAccountsLinked.Contains((int)ServerConfig.EXTERNAL_ACCOUNT.FACEBOOK) ? T._("Unlink account") : T._("Link account");
            appleLinkText.text = PlayerMng.Instance.ExternalAccountsLinked.Contains((int)ServerConfig.EXTERNAL_ACCOUNT.APPLE) ? T._("Unlink account") : T._("Link account");
            googleLinkText.text = PlayerMng.Instance.ExternalAccountsLinked.Contains((int)ServerConfig.EXTERNAL_ACCOUNT.GOOGLE) ? T._("Unlink account") : T._("Link account");
            steamLinkText.text = PlayerMng.Instance.ExternalAccountsLinked.Contains((int)ServerConfig.EXTERNAL_ACCOUNT.STEAM) ? T._("Unlink account") : T._("Link account");
        });
    }

    /// <summary>
    /// For a linked account, asks for confirmation, then a 2FA code, and unlinks with or without
    /// the code depending on which code-view callback fires; success refreshes the labels. An
    /// account that is not linked opens the web account page instead, since linking is not done in
    /// the app.
    /// </summary>
    private void OnExternalAccountUnlink(ServerConfig.EXTERNAL_ACCOUNT type, string name)
    {
        if (PlayerMng.Instance.ExternalAccountsLinked.Contains((int)type))
        {
            GenericPopupView.Instance.Show(T._("Unlink account"),
                T._("Do you really want to unlink your {0} account? By doing it, you won't be able to use it to log in to the game any more", name),
                () =>
                {
                    TWOFACodeInputView.Instance.Show((code) =>
                    {
                        PlayerMng.Instance.UnlinkExternalAccount(type, () =>
                        {
                            GenericPopupView.Instance.Show(T._("Account unlinked"), T._("Account succesfully unlinked"));
                            RefreshAccountLinking();
                        }, code);
                    }, () =>
                    {
                        PlayerMng.Instance.UnlinkExternalAccount(type, () =>
                        {
                            GenericPopupView.Instance.Show(T._("Account unlinked"), T._("Account succesfully unlinked"));
                            RefreshAccountLinking();
                        });
                    });
                });
        }
        else
        {
            LinkURL.OpenURL("https://www.cardgame.example/player/edit.php" + LinkURL.GetWebLoginParams() + "#account-linking");
        }
    }

    public void OnFacebookLinkUnlink()
    {
        OnExternalAccountUnlink(ServerConfig.EXTERNAL_ACCOUNT.FACEBOOK, "Facebook");
    }

    public void OnAppleLinkUnlink()
    {
        OnExternalAccountUnlink(ServerConfig.EXTERNAL_ACCOUNT.APPLE, "Apple");
    }

    public void OnGoogleLinkUnlink()
    {
        OnExternalAccountUnlink(ServerConfig.EXTERNAL_ACCOUNT.GOOGLE, "Google");
    }

    public void OnSteamLinkUnlink()
    {
        OnExternalAccountUnlink(ServerConfig.EXTERNAL_ACCOUNT.STEAM, "Steam");
    }

    /// <summary>
    /// The checks run in order, so only the first missing step is reported: no email, then no
    /// password, then an unconfirmed address. For example, an account with email and password but
    /// no confirmation gets the verify message.
    /// </summary>
    public void On2FA()
    {
        if (!player.IsConfirmed || !player.IsPasswordSet)
        {
            if (string.IsNullOrEmpty(player.Email))
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("Add an email address and verify it first"));
            }
            else if (!player.IsPasswordSet)
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("Set a password first"));
            }
            else
            {
                GenericPopupView.Instance.Show(T._("Error"), T._("Verify your email address first"));
            }

            return;
        }

        // After a phone number is entered, the code view receives that number as its last
        // argument, and the code and number go to PlayerMng.SetPhoneNumber; success refreshes the
        // 2FA area.
        PhoneNumberInputView.Instance.Show((number) =>
        {
            TWOFACodeInputView.Instance.Show((code) =>
            {
                PlayerMng.Instance.SetPhoneNumber(code, number, () =>
                    {
                        GenericPopupView.Instance.Show(T._("2FA Enabled"), T._("Succesfully enabled 2FA for this account"));
                        Refresh2FAZone();
                    }, null);
            }, null, null, true, number);
        }, () => { });
    }

    /// <summary>
    /// Asks for confirmation, then a 2FA code, and calls Revoke2FA with it; success shows a popup
    /// and refreshes the 2FA area.
    /// </summary>
    public void OnRemove2FA()
    {
        GenericPopupView.Instance.Show(T._("Removing 2FA"), T._("Do you really want to remove 2FA protection from this account?"), () =>
        {
            TWOFACodeInputView.Instance.Show((string code) =>
            {
                PlayerMng.Instance.Revoke2FA(code, () =>
                {
                    GenericPopupView.Instance.Show(T._("2FA Removed"), T._("Succesfully removed 2FA for this account"));
                    Refresh2FAZone();
                }, null);
            }, null, null, true, "");
        });
    }

    public void OnFAQ2FA()
    {
        GenericToolTipView.Instance.ShowFAQ(6);
    }

    public void OnCollectionValueClick()
    {
        ClintCityMapView.Instance.Show(0);
    }

    public void OnCollectionPercentClick()
    {
        ClintCityMapView.Instance.Show(0);
    }

    public void OnLegacyLevelClick()
    {
        PopupsMng.Instance.ShowLevelPopup(false);
    }

    /// <summary>
    /// Opens a single-selection native file dialog filtered to png, jpg, jpeg and gif; a cancelled
    /// dialog returns no paths and ends the flow.
    /// </summary>
    public void OnUploadAvatar()
    {
        var extensions = new[]
        {
            new SFB.ExtensionFilter("Image Files", "png", "jpg", "jpeg", "gif")
        };

        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open File", "", extensions, false);
        if (paths == null || paths.Length <= 0)
        {
            return;
        }

        OnAvatarSelected(paths[0]);
    }

    /// <summary>
    /// GIFs are sent byte for byte, base64-encoded, with extension "gif". Every other image is
    /// loaded through NativeGallery with a maxSize of 120 and kept readable, which EncodeToJPG
    /// needs, then re-encoded as JPG. The extension test is case-sensitive, so a file ending in
    /// .GIF takes the JPG path.
    /// </summary>
    private void OnAvatarSelected(string path)
    {
        if (path == null || path.Equals(""))
        {
            return;
        }

        if (Path.GetExtension(path).Contains(".gif"))
        {
            var fileInBase64 = System.Convert.ToBase64String(File.ReadAllBytes(path));
            API.DoSingleApiCall(new APICall("general.setPicture",
                new System.Collections.Generic.Dictionary<string, object>()
                {
                    { "fileInBase64", fileInBase64 },
                    { "extension", "gif" }
                }, OnAvatarUploaded));
        }
        else
        {
            var fileInBase64 = System.Convert.ToBase64String(
                NativeGallery.LoadImageAtPath(path, 120, false, true).EncodeToJPG());
            API.DoSingleApiCall(new APICall("general.setPicture",
                new System.Collections.Generic.Dictionary<string, object>()
                {
                    { "fileInBase64", fileInBase64 },
                    { "extension", "jpg" }
                }, OnAvatarUploaded));
        }
    }

    /// <summary>
    /// On success, reloads the player from the server so PictureURL points at the new image before
    /// the avatars are redrawn.
    /// </summary>
    private void OnAvatarUploaded(Data data, ErrorsData errors)
    {
        if (errors != null && errors.HasErrors())
        {
            GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
            return;
        }

        PlayerMng.Instance.LoadPlayer(gameObject, RefreshAvatarPrefabs, true);
    }

    /// <summary>
    /// Redraws the avatar on the profile view and on the home view, each only while that view is
    /// active and enabled.
    /// </summary>
    private void RefreshAvatarPrefabs()
    {
        if (PopupsMng.Instance.ProfileView.isActiveAndEnabled)
        {
            ImageAPI.LoadImage(gameObject, PlayerMng.Instance.Player.PictureURL, avatarPrefab.AvatarImg, null, true);
            avatarPrefab.SetPlayer(PlayerMng.Instance.Player);
        }

        if (HomeScene.Instance.HomeView.isActiveAndEnabled)
        {
            ImageAPI.LoadImage(gameObject, PlayerMng.Instance.Player.PictureURL,
                HomeScene.Instance.HomeView.PlayerAvatarPrefab.AvatarImg, null, true);
            HomeScene.Instance.HomeView.PlayerAvatarPrefab.SetPlayer(PlayerMng.Instance.Player);
        }
    }

    /// <summary>
    /// Builds display labels for the available frames in list order, mapping "none", "lvl1000" and
    /// "best" to fixed labels and capitalising the first letter of any other ID. The chosen index
    /// is used to look up AvailableAvatarFrames, so option order must follow list order, and labels
    /// must be distinct because Dictionary.Add throws on a repeated key.
    /// </summary>
    public void OnSelectAvatarFrame()
    {
        System.Collections.Generic.Dictionary<string, Sprite> options =
            new System.Collections.Generic.Dictionary<string, Sprite>();
        int i = 0;
        int currentIndex = 0;
        foreach (var availableAvatarFrame in PlayerMng.Instance.Player.AvailableAvatarFrames)
        {
            if (availableAvatarFrame.Equals("none"))
            {
                options.Add(T._("None"), null);
            }
            else if (availableAvatarFrame.Equals("lvl1000"))
            {
                options.Add(T._("Level 1000"), null);
            }
            else if (availableAvatarFrame.Equals("best"))
            {
                options.Add(T._("Best"), null);
            }
            else
            {
                options.Add(char.ToUpper(availableAvatarFrame[0]) + availableAvatarFrame.Substring(1), null);
            }

            // Records the position of the frame in use so the selector opens on it; if none
            // matches, it opens on the first option.
            if (PlayerMng.Instance.Player.AvatarFrame.Equals(availableAvatarFrame))
            {
                currentIndex = i;
            }

            i++;
        }

        GenericSelectorPopup.Instance.ShowOptions(options, currentIndex, (int newSelection) =>
        {
            API.DoSingleApiCall(new APICall("general.setAvatarFrame",
                                                new System.Collections.Generic.Dictionary<string, object>()
                                                {
                                                    {
                                                        "avatarFrame",
                                                        PlayerMng.Instance.Player.AvailableAvatarFrames[newSelection]
                                                    }
                                                },
                                                (Data data, ErrorsData errors) =>
                                                {
                                                    // An error shows the server message, but the profile
                                                    // reload below still runs either way.
                                                    if (errors != null && errors.HasErrors())
                                                    {
                                                        GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
                                                    }

                                                    // Reloads the profile before refreshing the avatars
                                                    // and the frame label, so both show the server's
                                                    // current frame.
                                                    PlayerMng.Instance.LoadProfile(gameObject, player, () =>
                                                    {
                                                        RefreshAvatarPrefabs();
                                                        RefreshAvatarFrameText();
                                                    });
                                                }));
        });
    }

    /// <summary>
    /// Uses the same mapping as the selector, with a null or empty frame also shown as None; for an
    /// ID like "abc" the label shows "Abc".
    /// </summary>
    public void RefreshAvatarFrameText()
    {
        var avatarFrameToDisplay = PlayerMng.Instance.Player.AvatarFrame;
        if (string.IsNullOrEmpty(avatarFrameToDisplay) || avatarFrameToDisplay.Equals("none"))
        {
            avatarFrameToDisplay = T._("None");
        }
        else if (avatarFrameToDisplay.Equals("lvl1000"))
        {
            avatarFrameToDisplay = T._("Level 1000");
        }
        else if (avatarFrameToDisplay.Equals("best"))
        {
            avatarFrameToDisplay = T._("Best");
        }
        else
        {
            avatarFrameToDisplay = char.ToUpper(PlayerMng.Instance.Player.AvatarFrame[0]) +
                                   PlayerMng.Instance.Player.AvatarFrame.Substring(1);
        }

        avatarFrameText.text = T._("Avatar frame") + " : <color=#FEC501>" + avatarFrameToDisplay + "</color>";
    }

    /// <summary>
    /// Closes the profile first, then asks YearlyRecapView to show.
    /// </summary>
    public void OnYearlyRecap()
    {
        OnBack();
        YearlyRecapView.Instance.ShowCall();
    }
}
