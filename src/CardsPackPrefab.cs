/*
 * Shows one CardsPack as a shop tile: SetPack stores the pack, and Refresh sets the pack image,
 * price, timer group, button label and button sprite. A countdown coroutine, kept in timerCr,
 * rewrites the timer text once per real-time second while a time limit or lock applies. OnDisable
 * and OnDestroy stop that coroutine through the same handle. OnClick shows a wait popup for a pack
 * locked by timer and otherwise hands the pack to the owner's callback.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using DG.Tweening;

public class CardsPackPrefab : MonoBehaviour
{
    [SerializeField] private Image packImg = null;
    [SerializeField] private TextMeshProUGUI priceText = null;

    [SerializeField] private GameObject timerGroup = null;
    [SerializeField] private TextMeshProUGUI timerText = null;
    [SerializeField] private Image buyBtnImg = null;
    [SerializeField] private Sprite buyBtnOnSprite = null;
    [SerializeField] private Sprite buyBtnOffSprite = null;
    [SerializeField] private TextMeshProUGUI buyBtnText = null;

    private System.Action<CardsPack> onClickCb = null;
    public System.Action<CardsPack> OnClickCb
    {
        set { onClickCb = value; }
    }

    private CardsPack pack;
    public CardsPack Pack { get { return pack; } }

    protected void OnDisable()
    {
        if ( timerCr != null )
            Coroutines.SecureStop( ref timerCr );
    }

    protected void OnDestroy()
    {
        if ( timerCr != null )
            Coroutines.SecureStop( ref timerCr );
    }

    public void SetPack( CardsPack p )
    {
        pack = p;
        Refresh();
    }

    private Coroutine timerCr = null;

    private void Refresh()
    {
        // A sprite bundled under Resources/Packs, named by CodeName, is tried first; the picture
        // URL is downloaded only when none exists.
        packImg.sprite = Resources.Load<Sprite>( "Packs/" + pack.CodeName );
        if ( packImg.sprite == null ) {
            ImageAPI.LoadImage( gameObject, pack.PictureURL, packImg );
        }

        priceText.text = pack.Cost.ToString();

        timerGroup.SetActive( pack.IsTimeLimited || pack.IsLockedByTimer );
        // The label is reset to "Buy" first, so the locked branch below can overwrite it.
        buyBtnText.GetComponent<Translatable>().T_Start( "Buy" ).Translate();

        // Only one branch runs, so a pack that is both time-limited and locked shows the end-date
        // countdown.
        if ( pack.IsTimeLimited )
        {
            Coroutines.SecureStart( EndDateCountdown(), ref timerCr );
        }
        else if ( pack.IsLockedByTimer )
        {
            Coroutines.SecureStart( AvailableTimeCountdown(), ref timerCr );
            buyBtnText.GetComponent<Translatable>().T_Start( "Locked" ).Translate();
        }
        else if ( pack.IsStarter )
        {
            RectTransform t = buyBtnText.transform.parent.GetComponent<RectTransform>();
            if ( t != null )
            {
                Sequence sq = DOTween.Sequence();
                // Punch strength 0.2 on x and y, over 1 second with vibrato 2; SetLoops(-1)
                // repeats it without end.
                sq.Append( t.DOPunchScale( new Vector3( 0.2f, 0.2f, 0 ), 1f, 2 ).SetLoops( -1 ) );
                sq.Play();
            }
        }

        // The on sprite is used when credits cover the cost; for example, cost 100 with 100
        // credits gives the on sprite.
        buyBtnImg.sprite = ( pack.Cost <= PlayerMng.Instance.Player.Credits ) ? buyBtnOnSprite : buyBtnOffSprite;
    }

    public void OnClick()
    {
        if ( pack.IsLockedByTimer ) {
            GenericPopupView.Instance.Show( T._( "Wait!" ), T._( "Next in" ) + " " + TextUtils.GetTimerTextFromTimestamp( pack.AvailableTime ) );
        }
        else if ( onClickCb != null ) {
            onClickCb( pack );
        }
    }

    /// <summary>
    /// Stops once EndDate is earlier than the current timestamp, leaving the last text in place.
    /// WaitForSecondsRealtime keeps ticking even when timeScale is zero.
    /// </summary>
    private IEnumerator EndDateCountdown() {
        while ( pack.EndDate >= AcuteUtils.Timestamp ) {
            timerText.text = "<size=24>" + T._( "Ends in" ) + "</size> " + TextUtils.GetTimerTextFromTimestamp( pack.EndDate );
            yield return new WaitForSecondsRealtime( 1 );
        }
    }

    private IEnumerator AvailableTimeCountdown() {
        while ( pack.AvailableTime >= AcuteUtils.Timestamp ) {
            timerText.text = "<size=24>" + T._( "Next in" ) + "</size> " + TextUtils.GetTimerTextFromTimestamp( pack.AvailableTime );
            yield return new WaitForSecondsRealtime( 1 );
        }
    }

}
