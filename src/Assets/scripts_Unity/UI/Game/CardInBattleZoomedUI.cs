/*
 * Zooms a battle card toward a waypoint and then shows a pillz box or an info box beside it. In a
 * team battle, a card the local player may not play shows a teammate tip instead. OpenZoom spins
 * the card with a DOTween sequence and starts a looping LeanTween wobble on the card's object.
 * After 0.5 seconds it picks a panel. CloseZoom reverses this with tweens, while CloseZoomNow
 * resets everything at once. isAnimatingZoom stops opening and closing from overlapping, and
 * showPanelTweenID lets a close cancel a panel choice that is still pending.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CardInBattleZoomedUI : MonoBehaviour
{
    [Header("Waypoint")]
    [SerializeField]
    private Transform zoomedWaypoint;

    [Header("Elements")]
    [SerializeField]
    private PillzBoxUI pillzBoxUI;
    [SerializeField]
    private InfoBoxUI infoBoxUI;
    [SerializeField]
    private TeamBattleTipUI teamBattleTipUI;
    public TeamBattleTipUI TeamBattleTipUI { get { return teamBattleTipUI; } }

    private CardPrefab zoomedCard;
    private Sequence openingSequence;
    /// <summary>
    /// While set, OpenZoom and CloseZoom return at once; it is cleared 0.25s after opening and 0.5s
    /// after closing.
    /// </summary>
    private bool isAnimatingZoom;


    /// <summary>
    /// Id of the pending delayed call that picks a panel, or -1 when none is pending.
    /// </summary>
    private int showPanelTweenID = -1;


    public void OpenZoom (CardPrefab cP)
    {
        if (BattleMng.Instance.CurrentBattle == null) {
            return;
        }

        if (isAnimatingZoom) {
            return;
        }

        zoomedCard = cP;

        // An unplayed player card in a team battle whose player is not the local player shows only
        // the tip for its position; no zoom or spin happens.
        if (zoomedCard.CardInBattle.IsPlayerCard &&
            zoomedCard.CardInBattle.RoundPlayed == -1 &&
            BattleMng.Instance.CurrentBattle.IsTeamBattle &&
            BattleMng.Instance.CurrentBattle.Player.ID != PlayerMng.Instance.Player.ID) {
            OnTipBox (zoomedCard.CardInBattle.PosInBattle);

            return;
        }

        // Hover movement and rotation are turned off so they do not fight the zoom tweens.
        zoomedCard.GetComponent<LevitateOnHover> ().SetShouldMoveWhenHovering (false, true);
        zoomedCard.GetComponent<LevitateOnHover> ().SetShouldRotateWhenHovering (false, false);

        // Clears earlier LeanTweens on the card, including a wobble left from a previous zoom.
        LeanTween.cancel (zoomedCard.gameObject);

        zoomedCard.MoveTo (zoomedWaypoint.position + new Vector3 (0, 1, 0), 0.66f, CustomCurvesMng.Instance.Slowmo);

        openingSequence.Kill ();
        openingSequence = DOTween.Sequence ();
        openingSequence.Append (zoomedCard.transform.DOBlendableLocalRotateBy (new Vector3 (0, 360, 0), 0.66f, RotateMode.FastBeyond360).SetEase (CustomCurvesMng.Instance.Slowmo));
        // Random.Range with float bounds includes both ends, so the tilt has x in [-5, 5] and y in
        // [3, 8] degrees.
        float randomX = UnityEngine.Random.Range (-5, 5f);
        float randomY = UnityEngine.Random.Range (3, 8f);
        openingSequence.Join (zoomedCard.transform.DOBlendableLocalRotateBy (new Vector3 (randomX, randomY, 0), 2f).SetEase (Ease.InOutQuad));
        openingSequence.Play ();

        // Once the 2s tilt ends, the card swings toward the mirrored tilt forever; for example, a
        // tilt of (2, 5) swings to (-2, -5) and back.
        LeanTween.delayedCall(zoomedCard.gameObject, 2f, () =>
        {
            if (zoomedCard != null)
                LeanTween.rotateLocal(zoomedCard.gameObject, new Vector3(-randomX, -randomY, 0), 5f).setEase(LeanTweenType.easeInOutQuad).setLoopPingPong(-1);
        });

        isAnimatingZoom = true;

        gameObject.SetActive (true);

        // The integer overload excludes the upper bound, so one of four sounds is chosen.
        SoundMng.Instance.PlaySFX ("card_appear_pillzbox_" + UnityEngine.Random.Range (1, 5).ToString ());

        LeanTween.delayedCall (0.25f, () => {
            isAnimatingZoom = false;
        });

        if (showPanelTweenID != -1) {
            LeanTween.cancel (showPanelTweenID);
            showPanelTweenID = -1;
        }

        // The pillz box needs an unplayed own card, the player's turn, a local battle player and
        // unlocked play; otherwise the info box is shown.
        showPanelTweenID = LeanTween.delayedCall (0.5f, () => {
            if (zoomedCard.CardInBattle.IsPlayerCard &&
               zoomedCard.CardInBattle.RoundPlayed == -1 &&
               BattleMng.Instance.CurrentBattle.IsPlayerTurn () &&
                BattleMng.Instance.CurrentBattle.Player.ID == PlayerMng.Instance.Player.ID &&
                !BattleMng.Instance.IsPlayCardLocked) {
                OnPillzBox ();
            } else {
                OnInfoBox ();
            }

            showPanelTweenID = -1;
        }).uniqueId;
    }

    public void OnPillzBox ()
    {
        pillzBoxUI.Show (zoomedCard);
        infoBoxUI.Hide ();
    }

    public void OnInfoBox ()
    {
        infoBoxUI.Show (zoomedCard.CardInBattle);
        pillzBoxUI.Hide ();
    }

    public void OnTipBox (int pos)
    {
        teamBattleTipUI.Show (pos);
        infoBoxUI.Hide ();
    }

    public void CloseZoom (bool keepPillzPlayed = false)
    {
        if (isAnimatingZoom) {
            return;
        }

        isAnimatingZoom = true;

        // Closing while the info box shows a card that is playable now returns to the pillz box
        // instead, outside the first tutorial.
        if (BattleMng.Instance.CurrentBattle != null &&
            infoBoxUI.gameObject.activeSelf &&
            zoomedCard.CardInBattle.IsPlayerCard &&
            zoomedCard.CardInBattle.RoundPlayed == -1 &&
            BattleMng.Instance.CurrentBattle.IsPlayerTurn () &&
            !BattleMng.Instance.IsFirstTutorial ()) {
            OnPillzBox ();
            isAnimatingZoom = false;
            return;
        }

        SoundMng.Instance.PlaySFX ("card_appear_pillzbox_" + UnityEngine.Random.Range (1, 5).ToString ());

        if (showPanelTweenID != -1) {
            LeanTween.cancel (showPanelTweenID);
            showPanelTweenID = -1;
        }

        if (zoomedCard != null) {
            LeanTween.cancel (zoomedCard.gameObject);
            openingSequence.Kill();
            // The field is cleared before the tweens start, so the callback can tell whether the
            // card was zoomed again in the meantime.
            CardPrefab cardCache = zoomedCard;
            zoomedCard = null;
            cardCache.ResetPos(0.5f, LeanTweenType.easeOutQuad);
            // This undoes the yaw. Small turns gain a full extra spin: a yaw of 10 gives -10, and
            // then -370.
            float toRotate = -cardCache.transform.localRotation.eulerAngles.y;
            if (Mathf.Abs(toRotate) < 45)
                toRotate -= 360;
            LeanTween.rotateAroundLocal(cardCache.gameObject, Vector3.up, toRotate, 0.5f).setEase(LeanTweenType.easeOutQuad).setOnComplete(()=>
            {
                // Hover is turned back on only if this card was not zoomed again while it rotated
                // back.
                if (cardCache != null && cardCache != zoomedCard)
                {
                    cardCache.GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, true);
                    cardCache.GetComponent<LevitateOnHover>().SetShouldRotateWhenHovering(true, false);
                    cardCache.ResetPosAndRot(0.1f, LeanTweenType.easeInOutQuad);
                }
            });
        }

        pillzBoxUI.Hide (keepPillzPlayed);
        infoBoxUI.Hide ();
        teamBattleTipUI.Hide ();

        // The object is hidden only after the 0.5s return tweens have finished.
        LeanTween.delayedCall (0.5f, () => {
            isAnimatingZoom = false;

            gameObject.SetActive (false);
        });
    }

    /// <summary>
    /// Resets without sound or tweens: the card snaps back and the object is hidden at once.
    /// </summary>
    public void CloseZoomNow ()
    {
        if (showPanelTweenID != -1) {
            LeanTween.cancel (showPanelTweenID);
            showPanelTweenID = -1;
        }

        pillzBoxUI.Hide (false);
        infoBoxUI.Hide ();

        if (zoomedCard != null) {
            LeanTween.cancel(zoomedCard.gameObject);
            zoomedCard.ResetPosAndRot(0, LeanTweenType.easeInOutCubic);
            zoomedCard.GetComponent<LevitateOnHover>().SetShouldMoveWhenHovering(true, true);
        }

        isAnimatingZoom = false;
        gameObject.SetActive (false);
    }

    public bool IsInfoOrPillzboxOpen ()
    {
        return infoBoxUI.gameObject.activeSelf || pillzBoxUI.gameObject.activeSelf;
    }
}
