/*
 * Drives the Rift home screen. On enable it indexes the skill-tree nodes by ID and disables the
 * play button. It then chains two asynchronous loads, the current rift and then the rift player,
 * and only after both fills in the run stats, slides the skill tree in and draws it. RefreshSkills
 * walks the tree recursively from the first skill, then mirrors the grid layouts and recolors the
 * links, all through the dictionary built by LoadSkillPrefabs. A rift Step of 0 is treated as no
 * run in progress by the stats display, OnPlay and the skill reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RiftView : MonoBehaviour {
	[Header("Upgrade Zone")]
	[SerializeField] private TextMeshProUGUI currentRunTimeLeftText = null;
	[SerializeField] private TextMeshProUGUI currentRunFightText = null;
	[SerializeField] private TextMeshProUGUI currentRunDrawText = null;
	[SerializeField] private TextMeshProUGUI currentRunLivesText = null;

	[SerializeField] private TextMeshProUGUI skillPointsText = null;
	[SerializeField] private TextMeshProUGUI nextSkillPointsText = null;
	[SerializeField] private RectTransform skillTreeViewportRT = null;

	[Header("Ranking zone")]
	[SerializeField] private RectTransform rankingRT = null;
	[SerializeField] private Transform rankingLayout = null;
	[SerializeField] private TextMeshProUGUI playerRankText = null;
	[SerializeField] private TextMeshProUGUI playerRankingPointsText = null;
	[SerializeField] private GameObject rankingLinePrefab = null;
	[SerializeField] private GameObject rankingGroup = null;

	[Header("Buttons")]
	[SerializeField] private TextMeshProUGUI playBtnText = null;

	[Header("Skill links colors")]
	[SerializeField] private Color lockedLinkColor = new Color();
	[SerializeField] private Color unlockedLinkColor = new Color();

	[Header("Objectives notification")]
	[SerializeField] private GameObject objectivesNotif = null;
	[SerializeField] private TextMeshProUGUI objectivesNotifCount = null;

	/// <summary>
	/// Reset at the start of RefreshSkills and set by SetSkill when any visited skill is not
	/// unlocked; it decides whether XP progress toward the next point is shown or the text is
	/// cleared.
	/// </summary>
	bool hasAtLeastOneLockedSkill = false;

	/// <summary>
	/// Stays null until the first OnEnable, then is built once and reused on later enables. Keys
	/// are each node's SkillID, including nodes that are inactive.
	/// </summary>
	Dictionary<int, RiftSkillPrefab> skillPrefabs = null;

	protected void OnEnable() {

		SoundMng.Instance.PlayMusic("music_home_loop", true, true, false, 1f);
		// The button is the text's parent; it stays disabled until both loads below finish, so
		// OnPlay cannot run before CurrentRift and RiftPlayer exist.
		playBtnText.transform.parent.GetComponent<Button>().interactable = false;

		HomeScene.Instance.ShowRiftBackground();

		LoadSkillPrefabs();

		// Pushes the viewport's left edge 5000 units to the right so RefreshInfos can tween it
		// back to 0, giving a slide-in on every enable.
		skillTreeViewportRT.offsetMin = new Vector2(5000f, skillTreeViewportRT.offsetMin.y);

		// The badge shows only for a non-empty list, while the count text is always set.
		objectivesNotif.SetActive( RiftObjectivesView.Instance.NotificationObjectivesIDs.Count > 0 );
		objectivesNotifCount.text = RiftObjectivesView.Instance.NotificationObjectivesIDs.Count.ToString();

		// The nesting fixes the order: rift first, then player, then RefreshInfos, which reads
		// both.
		RiftMng.Instance.LoadCurrentRift( () => {

			RiftMng.Instance.GetRiftPlayer( () => {
				playBtnText.transform.parent.GetComponent<Button>().interactable = true;
				RefreshInfos();
			} );
		} );
	}

	protected void OnDisable() {
		// Stops any slide still running so it does not keep moving a disabled view.
		LeanTween.cancel( skillTreeViewportRT );
		LeanTween.cancel( rankingRT );
	}

	void LoadSkillPrefabs() {

		if( skillPrefabs == null ) {

			skillPrefabs = new Dictionary<int, RiftSkillPrefab>();

			RiftSkillPrefab[] rarray = skillTreeViewportRT.GetComponentsInChildren<RiftSkillPrefab>( true );

			foreach( RiftSkillPrefab r in rarray ) {
				// Dictionary.Add throws on a repeated key, so every node under the viewport must
				// carry a distinct SkillID.
				skillPrefabs.Add( r.SkillID, r );
			}
		}
	}

	private void RefreshInfos() {

		// No run in progress: every stat shows a dash placeholder.
		if ( (int) RiftMng.Instance.CurrentRift.Step == 0 ) {
			currentRunTimeLeftText.GetComponent<Translatable>().T_Start( "Time left : {0}", new List<object> { "-" } ).Translate();
			currentRunFightText.text = "-";
			currentRunDrawText.GetComponent<Translatable>().T_Start( "Draw left : {0}{1}cards{2}", new List<object> { "-", " <size=28>", "</size>" } ).Translate();
			currentRunLivesText.GetComponent<Translatable>().T_Start( "Lives : -" ).Translate();
		} else {
			// Remaining time is formatted from the expiration timestamp; the fights, draws and
			// lives values come straight from the current rift.
			currentRunTimeLeftText.GetComponent<Translatable>().T_Start( "Time left : {0}", new List<object> { TextUtils.GetTimerTextFromTimestamp( RiftMng.Instance.CurrentRift.TimeExpiration, true, 28, true ) } ).Translate();
			currentRunFightText.text = RiftMng.Instance.CurrentRift.FightsCount.ToString();
			currentRunDrawText.GetComponent<Translatable>().T_Start( "Draw left : {0}{1}cards{2}", new List<object> { RiftMng.Instance.CurrentRift.PicksLeftCount, " <size=28>", "</size>" } ).Translate();
			currentRunLivesText.GetComponent<Translatable>().T_Start( "Lives : {0}",(object)RiftMng.Instance.CurrentRift.PlayerLives ).Translate();
		}

		// Tweens the left offset from its current x, which is 5000 after OnEnable, to 0 over 0.75
		// s with a cubic ease-out.
		LeanTween.value(skillTreeViewportRT.gameObject, ( float value ) => skillTreeViewportRT.offsetMin = new Vector2( value,skillTreeViewportRT.offsetMin.y),skillTreeViewportRT.offsetMin.x, 0f ,.75f ).setEase( LeanTweenType.easeOutCubic );
		RefreshSkills();
	}

	public void RefreshSkills() {

		hasAtLeastOneLockedSkill = false;

		// Recurses through NextSkills, so only skills reachable from FirstSkill are visited.
		SetSkill( RiftMng.Instance.FirstSkill );

		skillPointsText.text = RiftMng.Instance.RiftPlayer.AvailableSkillPoints.ToString();

		if ( hasAtLeastOneLockedSkill ) 
			nextSkillPointsText.GetComponent<Translatable>().T_Start( "Next point : {0}{1}/ {2}{3} xp", new List<object> { RiftMng.Instance.RiftPlayer.CurrentLevelXP, " <size=28>", RiftMng.Instance.RiftPlayer.NextLevelXP, "</size>" } ).Translate();
		else nextSkillPointsText.GetComponent<Translatable>().X_Start( "" ).Translate();

		GridLayoutGroup[] glarray = skillTreeViewportRT.GetComponentsInChildren<GridLayoutGroup>();

		foreach ( GridLayoutGroup g in glarray ) {

			// Only grids still starting at UpperLeft are flipped, so a later RefreshSkills call,
			// such as after a reset, does not flip them back. The loop moves the current first
			// child to index count-1-i. With A,B,C: i=0 gives B,C,A; i=1 gives C,B,A; i=2 leaves C
			// at 0. The child order ends up reversed to match the new corner.
			if ( g.startCorner == GridLayoutGroup.Corner.UpperLeft ) {

				g.startCorner = GridLayoutGroup.Corner.UpperRight;

				for ( int i = 0 ; i < g.transform.childCount ; i++ ) {
					g.transform.GetChild( 0 ).SetSiblingIndex( g.transform.childCount - 1 - i );
				}
			}
		}

		RefreshLinks();
	}

	private void RefreshLinks() {

		// Inactive links are included. Each end of a link is colored separately by whether the
		// skill at that end is unlocked.
		RiftSkillLinkPrefab[] arraySkillLinkPrefab = skillTreeViewportRT.GetComponentsInChildren<RiftSkillLinkPrefab>( true );

		foreach ( RiftSkillLinkPrefab rsp in arraySkillLinkPrefab ) {
			rsp.SetColors(GetSkillPrefab( rsp.BeforeSkillID ).IsUnlocked ? unlockedLinkColor : lockedLinkColor, GetSkillPrefab( rsp.AfterSkillID ).IsUnlocked ? unlockedLinkColor : lockedLinkColor) ;
		}
	}

	RiftSkillPrefab GetSkillPrefab( int skillID ) {

		// Unknown IDs are logged and return null.
		if ( !skillPrefabs.ContainsKey( skillID ) ) {
			Debug.Log( "ERROR : Skill prefab with ID : " + skillID + " does not exists" );
			return null;
		}

		return skillPrefabs[skillID];
	}

	/// <summary>
	/// A skill is unlockable when the player has at least one point and the skill is a root
	/// (ParentID 0) or its parent is unlocked. For example, with 1 point and an unlocked parent it
	/// is unlockable; with 0 points no skill is. Children are still visited when this skill has no
	/// node.
	/// </summary>
	private void SetSkill(RiftSkill rS) {

		if ( !skillPrefabs.ContainsKey( rS.ID ) ) {
			Debug.Log( "ERROR : No Skill prefab with ID : " + rS.ID );
		} else {

			skillPrefabs[rS.ID].SetSkill( rS,RiftMng.Instance.RiftPlayer.UnlockedSkillsIDs.Contains( rS.ID ),(RiftMng.Instance.RiftPlayer.AvailableSkillPoints > 0 && (rS.ParentID == 0 || RiftMng.Instance.RiftPlayer.UnlockedSkillsIDs.Contains( rS.ParentID )))) ;

			if ( !RiftMng.Instance.RiftPlayer.UnlockedSkillsIDs.Contains( rS.ID ) ) {
				hasAtLeastOneLockedSkill = true;
			}
		}

		foreach ( RiftSkill r in rS.NextSkills ) {
			SetSkill( r );
		}
	}

	public void OnExploration() {
		if ( !RiftMng.Instance.IsExplorerTabUnlocked() ) {
			// While the explorer tab is locked, the node keyed 5 plays its lighting effect instead
			// of opening the objectives.
			skillPrefabs[5].ShowLightingEffect();
		} else {
			objectivesNotif.SetActive( false );
			RiftObjectivesView.Instance.Show();
		}
	}

	public void OnRanking() {

		rankingGroup.SetActive( true );
		// Cancelling a close slide that is still running keeps its completion callback from hiding
		// the group that was just shown.
		LeanTween.cancel( rankingRT );

		// The panel is placed at x 791 and then moved by TweenUtils over 0.2 s.
		rankingRT.anchoredPosition = new Vector2( 791f,0f );
		TweenUtils.MoveAnchoredX( rankingRT,-791f,.2f ).setEase( LeanTweenType.easeOutQuad );

		RefreshExplorationRanking();
	}

	public void OnCloseRanking() {

		LeanTween.cancel( rankingRT );

		// The group is deactivated only once the slide-out completes.
		TweenUtils.MoveAnchoredX( rankingRT,791f,.2f ).setEase( LeanTweenType.easeInQuad ).setOnComplete( () =>
			rankingGroup.SetActive( false )
		);
	}

	private void RefreshExplorationRanking() {

		RiftMng.Instance.GetRanking( () => {

			// Clearing inside the callback keeps the old lines visible until the new data arrives.
			ClearRanking();

			foreach ( RankingLine r in RiftMng.Instance.Ranking.RankingLines ) {
				GameObject go = Instantiate( rankingLinePrefab, rankingLayout, false );
				go.GetComponent<RankingLinePrefab>().SetRankingLine( r,0 );
			}

			// With no ranking line for the player, rank and score show a dash.
			if ( RiftMng.Instance.Ranking.PlayerRankingLine != null ) {
				playerRankText.GetComponent<Translatable>().T_Start( "Your rank :" ).X_Add( " <color=#F2A704>" + RiftMng.Instance.Ranking.PlayerRankingLine.Rank + "</color>" ).Translate();
				playerRankingPointsText.GetComponent<Translatable>().T_Start( "Your score :" ).X_Add( " <color=#F2A704>" + RiftMng.Instance.Ranking.PlayerRankingLine.Score + "</color>" ).Translate();
			} else {
				playerRankText.GetComponent<Translatable>().T_Start( "Your rank :" ).X_Add( " <color=#F2A704>-</color>" ).Translate();
				playerRankingPointsText.GetComponent<Translatable>().T_Start( "Your score :" ).X_Add( " <color=#F2A704> - </color>" ).Translate();
			}
		} );
	}

	private void ClearRanking() {

		// Destroy takes effect at the end of the frame, so the children stay in place while this
		// loop runs.
		foreach( Transform t in rankingLayout ) {
			Destroy( t.gameObject );
		}
	}

	public void OnPlay() {

		if ( (int) RiftMng.Instance.CurrentRift.Step == 0 ) {

			// A new rift must be created on the server side of RiftMng before the scene switch; an
			// ongoing run switches scenes at once.
			RiftMng.Instance.CreateNewRift( () => {
				ScenesMng.Instance.ShowRift();
			} );

		} else ScenesMng.Instance.ShowRift();
	}

	public void OnBack() {
		HomeScene.Instance.OnPlay();
	}

	public void OnResetSkillsClick() {

		// Resetting is refused while a run is in progress.
		if ( (int) RiftMng.Instance.CurrentRift.Step != 0 ) {
			GenericPopupView.Instance.Show( T._( "Wait a minute" ), T._( "You can't reset your skills while you have an ongoing rift run" ) );
			return;
		}

		GenericPopupView.Instance.Show( T._( "Reset your skills?" ), T._( "Reset your skills for {0} valleno?", RiftMng.Instance.ResetCost ),
			() => RiftMng.Instance.ResetSkills( () => RiftMng.Instance.GetRiftPlayer( () => {
				// After the reset the player is reloaded, and the skills are refreshed only while
				// HomeScene still exists.
				if ( HomeScene.Instance != null ) RefreshSkills();
			} ) ), null );
	}

	public void OnMoreInfos() {
		LinkURL.OpenURL( "https://www.game-portal.example/game/gamemodes/" + LinkURL.GetWebLoginParams() + "&gamemode=therift",false );
	}

	/// <summary>
	/// The three tooltip handlers show fixed, translated titles and texts.
	/// </summary>
	public void OnRunLevelTooltip() {
		GenericToolTipView.Instance.Show( T._( "Current run level" ),
			T._( "Your goal, if you accept it, is to go as far as possible with what you have in your card collection, pushing back the enemies you will encounter at each station." ) );
	}

	public void OnSkillPointsTooltip() {
		GenericToolTipView.Instance.Show( T._( "Skill points" ),
			T._( "During your runs in The Rift, you will earn experience points. If you get enough points, you will receive 1 skill point to spend in the skill tree." ) );
	}

	public void OnPathTooltip() {
		GenericToolTipView.Instance.Show( T._( "Rift paths" ),
			T._( "A path is a series of specific stages represented by colored routes on the map." ) );
	}
}
