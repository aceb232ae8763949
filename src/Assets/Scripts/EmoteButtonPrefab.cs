/*
 * A button for one emote, which sends it where the current context requires: to teammates in a
 * team battle, to the club chat, or to the battle opponent. SetEmote stores the emote and two
 * flags that pick the route in OnClick, and draws the emote with the local player's level.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmoteButtonPrefab : MonoBehaviour
{
	[SerializeField] private EmotePrefab emotePrefab = null;

	private EmotesConfig.EMOTE emote;

	bool isChat;
	bool isTeamBattle;


	public void SetEmote(EmotesConfig.EMOTE e, bool chat = false, bool teamBattle = false)
	{
		emote = e;
		isChat = chat;
		isTeamBattle = teamBattle;
		emotePrefab.SetEmote(emote, PlayerMng.Instance.Player.LevelNumber);
	}

	public void OnClick()
	{
		// In a team battle the route depends on the battle step. With no battle yet the
		// matchmaking view shows the emote; at step 2 or 3 the picks-and-bans view shows it; at
		// step 5 the battle scene shows it, if one exists. Any other step does nothing.
		if (isTeamBattle)
		{
			if (TeamBattleMng.Instance.CurrentTeam != null && TeamBattleMng.Instance.CurrentTeam.Players != null)
			{
				if (TeamBattleMng.Instance.CurrentTeam.TeamBattle == null)
				{
					TeamBattleMatchmakingView.Instance.TeamEmotesUI.StartCooldown();
					TeamBattleMatchmakingView.Instance.TeamEmotesUI.ShowEmote(emote, false);
					TeamBattleMatchmakingView.Instance.TeamEmotesUI.HideEmotesLayout();

					// Sent to every teammate except the local player, who already sees it locally.
					foreach (Player p in TeamBattleMng.Instance.CurrentTeam.Players)
					{
						if (p.ID != PlayerMng.Instance.Player.ID)
							SocketMng.Instance.SendDirectEvent(p.ID, SocketMng.EVENT_TYPE.SEND_TEAMMATE_EMOTE, ((int)emote).ToString(), "");
					}
				}
				else if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 2 || TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 3)
				{
					TeamBattlePicksAndBansView.Instance.TeamEmotesUI.StartCooldown();
					TeamBattlePicksAndBansView.Instance.TeamEmotesUI.ShowEmote(emote, false);
					TeamBattlePicksAndBansView.Instance.TeamEmotesUI.HideEmotesLayout();

					foreach (Player p in TeamBattleMng.Instance.CurrentTeam.Players)
					{
						if (p.ID != PlayerMng.Instance.Player.ID)
							SocketMng.Instance.SendDirectEvent(p.ID, SocketMng.EVENT_TYPE.SEND_TEAMMATE_EMOTE, ((int)emote).ToString(), "");
					}
				}
				else if (TeamBattleMng.Instance.CurrentTeam.TeamBattle.Step == 5 && BattleScene.Instance != null)
				{
					BattleScene.Instance.TeamMateInBattleUI.TeamEmotesUI.StartCooldown();
					BattleScene.Instance.TeamMateInBattleUI.TeamEmotesUI.ShowEmote(emote, false, true);
					BattleScene.Instance.TeamMateInBattleUI.TeamEmotesUI.HideEmotesLayout();

					foreach (Player p in TeamBattleMng.Instance.CurrentTeam.Players)
					{
						if (p.ID != PlayerMng.Instance.Player.ID)
							SocketMng.Instance.SendDirectEvent(p.ID, SocketMng.EVENT_TYPE.SEND_TEAMMATE_EMOTE, ((int)emote).ToString(), "");
					}
				}
			}
		}
		else
		{
			if (isChat)
			{
				// Chat emotes travel as a text message holding the enum's integer, so an emote
				// with value 4 is sent as "@EMOTE:4".
				ClubChatMng.Instance.SendNewMessage("@EMOTE:" + ((int)emote).ToString());

				ClubChatView.Instance.OnEmotesLayout(); //emulate click on button for close
			}
			else
			{
				// Outside a battle nothing is sent and no cooldown starts, but the emote is still
				// shown and the layout closed.
				if (BattleMng.Instance.CurrentBattle != null)
				{
					BattleScene.Instance.PlayerInBattleUI.EmotesUI.StartCooldown();
					SocketMng.Instance.SendDirectEvent(
						BattleMng.Instance.CurrentBattle.Opponent.ID,
						SocketMng.EVENT_TYPE.EMOTE,
						((int)emote).ToString(),
						BattleMng.Instance.CurrentBattle.ID.ToString());
				}

				BattleScene.Instance.PlayerInBattleUI.EmotesUI.ShowEmote(emote, PlayerMng.Instance.Player);
				BattleScene.Instance.PlayerInBattleUI.EmotesUI.HideEmotesLayout();
			}
		}
	}
}
