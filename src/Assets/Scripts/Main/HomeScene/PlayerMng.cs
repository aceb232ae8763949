/*
 * Keeps the local player record in sync with the server and handles account-level calls: external
 * account links, phone number, two-factor codes and other players' profiles. LoadPlayer requests a
 * full init on first use or when forced, and a lighter refresh otherwise. Both replies go through
 * ReceivePlayerData, which merges the player object, raises popups and notifications, runs the
 * stored callback and then starts an asynchronous certificate load. A request-level failure of a
 * player or profile load logs the user out, while reply errors on the other calls are shown in a
 * generic popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerMng : MonoBehaviour 
{
	/// <summary>
	/// Assigned in the constructor, so it refers to the latest component.
	/// </summary>
	public static PlayerMng Instance;

	private Player player;

	public Player Player 
	{
		get { return player; }
		set { player = value; }
	}

	/// <summary>
	/// Caller and callback of the last LoadPlayer call. A later call overwrites them, so only the
	/// newest callback runs, and only when a caller object was given.
	/// </summary>
	private GameObject lastPlayerCaller;
	private Action onPlayerLoadedCb;
	
	private bool isConnected;
	private object loginRewards;

  	private List<int> externalAccountsLinked = new List<int>();

	private bool hasEFCVotes;
	private bool hasAdventUnclaimedRewards = false;
	private long lastPlayerFullRefreshTimestamp = 0;

	public PlayerMng()
	{
		Instance = this;
	}

	public bool IsConnected 
	{
		get { return isConnected;}
		set { isConnected = value;}
	}

	public object LoginRewards
	{
		get { return loginRewards; }
		set { loginRewards = value; }
	}

	public bool HasEFCVotes 
	{
		get { return hasEFCVotes; }
	}

	public bool HasAdventUnclaimedRewards
	{
		get { return hasAdventUnclaimedRewards; }
		set { hasAdventUnclaimedRewards = value; }
	}

	public long LastPlayerFullRefreshTimestamp
	{
		get { return lastPlayerFullRefreshTimestamp;}
	}

	public List<int> ExternalAccountsLinked
	{
		get { return externalAccountsLinked; }
	}

	public void LoadExternalAccounts(Action cb = null)
	{
		API.DoSingleApiCall(
			new APICall(
				"general.externalAccountTypes",
				null,
				(Data data, ErrorsData errors) => 
				{
					// On a reply error the popup is shown and cb is not called.
					if (errors != null && errors.HasErrors())
					{
						GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
						return;
					}

					// The cached list is replaced only when the reply holds a list. Each entry
					// goes through Convert.ToInt32, so numeric values of other types are accepted.
					if (data.Get("externalAccountTypeIDs") is List<object>)
					{
						externalAccountsLinked = new List<int>();
						foreach (var accountID in (data.Get("externalAccountTypeIDs") as List<object>))
						{
							externalAccountsLinked.Add(Convert.ToInt32(accountID));
						}
					}
					else 
					{
						Debug.Log("externalAccountTypeIDs is not a list");
					}

					if (cb != null) cb();
				}
			)
		);
	}

	public void UnlinkExternalAccount(ServerConfig.EXTERNAL_ACCOUNT typeID, Action cb = null, string code = "") // code param is used for 2fa verification
	{
		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			{ "typeID", (int)typeID }
		};

		// The 2FACode key is sent only when a non-empty code is given.
		if (!string.IsNullOrEmpty(code)) payload.Add("2FACode", code);

		API.DoSingleApiCall(
			new APICall(
				"general.unlinkExternalAccount",
				payload,
				(Data data, ErrorsData errors) => 
				{
					if (errors != null && errors.HasErrors())
					{
						GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
						return;
					}

					if (cb != null) cb();
				}
			)
		);
	}
	
	public void LoadPlayer(GameObject caller, Action cb = null, bool forceFull = false)
	{
		lastPlayerCaller = caller;
		onPlayerLoadedCb = cb;


		// A full init runs when no player is cached yet or forceFull is set; otherwise the cheaper
		// refresh call is made.
		if (player == null || forceFull) //first refresh || forced full refresh
		{
			API.DoSingleApiCall(
	   			new APICall(
	   				"general.initPlayer",
	   				null,
		   			(Data data, ErrorsData errors) =>
		   			{
		   				ReceivePlayerData(data, errors);
		   				// The sync steps run only after a full init, and are skipped when the
		   				// reply produced no player.
		   				if (player == null) return;

		   				player.SyncXpAndLevel();
		   				player.SyncGrade();
		   				player.SyncLeague();
		   			},
		   			ReceivePlayerDataError
	   			)
	   		);
	   		// Stamped when the request is issued, before its reply arrives.
	   		this.lastPlayerFullRefreshTimestamp = AcuteUtils.Timestamp;
	   		return;
		}

		API.DoSingleApiCall(
	   		new APICall(
	   			"general.refreshPlayer",
	   			null,
		   		ReceivePlayerData,
		   		ReceivePlayerDataError
	   		)
	   	);
	}
	
	public void LoadProfile(GameObject caller, Player p, Action cb = null)
	{
		API.DoSingleApiCall(
	   		new APICall(
	   			"players.profile",
	   			new Dictionary<string, object>{
	   				{ "id", p.ID }
	   			},
	   			(Data data, ErrorsData errors) => {
					// On reply errors the profile is left untouched, but the callback still runs,
					// so callers are not left waiting.
					if (errors != null && errors.HasErrors())
					{
						if (caller != null && cb != null) cb();
						return;
					}
					Data playerData = new Data(data.Get("Profile"));
		   			p.SetData(playerData);
		   			if (caller != null && cb != null) cb();
		   		},
		   		ReceiveProfileDataError
	   		)
	   	);
	}


	public void UpdatePlayer(Data data)
	{
		if (player == null)
		{
			// The first data builds the Player, and later data merges into the same instance.
			player = new Player(data);
		}
		else
		{
			player.SetData(data);
		}
	}

	
	public void ReceivePlayerData(Data data, ErrorsData errors)
	{
		if (errors != null && errors.HasErrors())
		{
			// Errors still fire the pending callback once and clear it, but no player data is
			// applied.
			if (lastPlayerCaller != null && onPlayerLoadedCb != null)
			{
				onPlayerLoadedCb();
				onPlayerLoadedCb = null;
			}
			return;
		}

		if (data.Exist("Player"))
		{
			UpdatePlayer(new Data(data.Get("Player")));
		}

		if (data.Exist("showWelcomeBackPopup") && data.Get<bool>("showWelcomeBackPopup"))
		{
			WelcomeBackPopupView.Instance.Show();
		}

		// The mission season popup takes precedence; the EFC season popup shows only when the
		// mission one is not requested.
		if (data.Exist("showNewMissionSeasonPopup") && data.Get<bool>("showNewMissionSeasonPopup"))
		{
			PopupsMng.Instance.GetNewSeasonPopupView().Show(true);
		}
		else if (data.Exist("showNewEFCSeasonPopup") && data.Get<bool>("showNewEFCSeasonPopup"))
		{
			PopupsMng.Instance.GetNewSeasonPopupView().Show(false);
		}

		if (data.Exist("hasEFCVotes"))
		{
			hasEFCVotes = data.Get<bool>("hasEFCVotes");
		}

		if (data.Exist("hasAdventUnclaimedRewards"))
		{
			hasAdventUnclaimedRewards = data.Get<bool>("hasAdventUnclaimedRewards");

			// The advent badge is redrawn only while the home view is active; otherwise only the
			// flag is stored.
			if (HomeScene.Instance != null && HomeScene.Instance.HomeView.isActiveAndEnabled)
			{
				HomeScene.Instance.HomeView.RefreshAdventCalendarNotification();
				HomeScene.Instance.PlayView.RefreshAdventCalendarNotification();
			}
		}

		if (data.Exist("Onboarding"))
		{
			OnboardingMng.Instance.Init(new Data(data.Get("Onboarding")));
		}
	
		if (data.Exist("loginRewards"))
		{
			loginRewards = data.Get("loginRewards");
		}

		// The callback runs before certificates are loaded, so they may still be unset on the
		// player when it fires.
		if (lastPlayerCaller != null && onPlayerLoadedCb != null)
		{
			onPlayerLoadedCb();
			onPlayerLoadedCb = null;
		}

		CollectionHandler.LoadCertificates((List<CardCertificate> immortalCertificates, List<CardCertificate> rampageCertificates) => {
			if (player != null)
			{
				player.ImmortalCertificates = immortalCertificates;
				player.RampageCertificates = rampageCertificates;
			}
		});
	}	
	
	public void Send2FACode(Action<long> onDone, Action<long> onFail, string number = "")
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();

		if (!string.IsNullOrEmpty(number)) payload.Add("number", number);

		API.DoSingleApiCall(
	   		new APICall(
	   			"general.send2FACode",
	   			payload,
	   			(Data data, ErrorsData errors) => {

	   				// endDelayTimestamp goes to both onDone and onFail, while a request-level
	   				// failure reports 0 instead.
	   				long endDelayTimestamp = data.Get<long>("endDelayTimestamp");

	   				if (errors != null && errors.HasErrors())
					{
						GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
						if (onFail != null) onFail(endDelayTimestamp);
						return;
					}

		   			if (onDone != null) onDone(endDelayTimestamp);
		   		},
		   		(string errorMsg) => 
		   		{
					GenericPopupView.Instance.Show(T._("Error"), errorMsg);
		   			if (onFail != null) onFail(0);
		   		}
	   		)
	   	);
	}

	public void SetPhoneNumber(string code, string number, Action onDone, Action onFail)
	{
		// An empty code or number returns without calling either callback.
		if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(number))
		{
			return;
		}

		API.DoSingleApiCall(
			new APICall(
				"general.setNumber",
				new Dictionary<string, object>
				{ 
					{ "2FACode", code },
					{ "number", number }
				},
				(Data data, ErrorsData errors) => 
				{
					if (errors != null && errors.HasErrors())
					{
						GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
						if (onFail != null) onFail();
						return;
					}						
					// Keeps only the last four characters behind six asterisks, so a ten-character
					// number shows six asterisks and its final four digits.
					Instance.player.Number = "******" + number.Substring(number.Length - 4);
					if (onDone != null) onDone();
				},
				(string errorMsg) => 
				{
					// A request-level failure here shows the message but does not call onFail.
					GenericPopupView.Instance.Show(T._("Error"), errorMsg);
				}
			)
		);
	}

	public void Revoke2FA(string code, Action onDone, Action onFail)
	{
		API.DoSingleApiCall(
			new APICall(
				"general.revoke2FA",
				new Dictionary<string, object>
				{ 
					{ "2FACode", code }
				},
				(Data data, ErrorsData errors) => 
				{
					if (errors != null && errors.HasErrors())
					{
						GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
						if (onFail != null) onFail();
						return;
					}						
					// Clearing the stored number mirrors the revoked two-factor setup locally.
					Instance.player.Number = "";
					if (onDone != null) onDone();
				},
				(string errorMsg) => 
				{
					GenericPopupView.Instance.Show(T._("Error"), errorMsg);
				}
			)
		);
	}

	public void ReceivePlayerDataError(string error)
	{
		// Any request-level failure of a player load ends the session.
		ServerMng.Instance.Logout();
	}

	public void ReceiveProfileDataError(string error)
	{
		ServerMng.Instance.Logout();
	}
}
