/*
 * Shows the city map with clan pins and a filter that cycles through All, None and each clan in
 * name order. Choosing a clan hides the pins of other clans and scrolls to that clan's pin. Pins
 * are matched to clans by their GameObject names. Clicking a pin opens ClanPopupView, which calls
 * back into GetClanPin and MoveMapToPin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClintCityMapView : MonoBehaviour
{
    [Header( "Pins" )]
    [SerializeField] private Transform pinsParent = default;
    [Header( "Filter" )]
    [SerializeField] private GameObject previousClanButton = default;
    [SerializeField] private GameObject nextClanButton = default;
    [SerializeField] private TextMeshProUGUI currentClanText = default;

    // Singleton
    public static ClintCityMapView Instance;
    private List<Clan> orderedClans;
    /// <summary>
    /// -2 means all pins, -1 means no pins, and 0 or more is an index into orderedClans.
    /// </summary>
    private int currentDisplayedClanPin = -2;

    public ClintCityMapView()
    {
        Instance = this;
    }

    public void Show( int clanID = 0 )
    {
        SoundMng.Instance.PlayAmbience( "ambience_clint_city_map", true, 1f );

        // For filter refresh
        orderedClans = ClansMng.Instance.Clans.OrderBy( c => c.Name ).Where( c => c.ID != 0 ).ToList();
        currentDisplayedClanPin = -2;

        gameObject.SetActive( true );
        RefreshCurrentPin();

        // A nonzero clanID opens that clan's popup straight away, as if its pin had been clicked.
        if ( clanID != 0 )
        {
            OnClanMapPinClick( clanID );
        }
    }

    public void Hide()
    {
        SoundMng.Instance.StopAmbience( true );
        SoundMng.Instance.StopWeather( true );

        gameObject.SetActive( false );
    }

    public void OnClanMapPinClick( int clanID )
    {
        ClanPopupView.Instance.ShowClan( ClansMng.Instance.GetClan( clanID ) );
    }

    public void OnPreviousClanPin()
    {
        // -2 is the lower bound, so stepping back goes from clan 0 to None and then to All.
        if ( currentDisplayedClanPin > -2 )
        {
            currentDisplayedClanPin--;
            RefreshCurrentPin();
        }
    }

    public void OnNextClanPin()
    {
        if ( currentDisplayedClanPin < orderedClans.Count - 1 )
        {
            currentDisplayedClanPin++;
            RefreshCurrentPin();
        }
    }

    public void RefreshCurrentPin()
    {
        // All
        if ( currentDisplayedClanPin == -2 )
        {
            currentClanText.text = T._( "All" );
            foreach ( Transform pin in pinsParent ) pin.gameObject.SetActive( true );
        }
        // None
        else if ( currentDisplayedClanPin == -1 )
        {
            currentClanText.text = T._( "None" );
            foreach ( Transform pin in pinsParent ) pin.gameObject.SetActive( false );
        }
        // Clan
        else
        {
            currentClanText.text = orderedClans[currentDisplayedClanPin].Name;
            foreach ( Transform pin in pinsParent )
            {
                // The trailing dash keeps IDs apart: clan 1 looks for "Image-Pin-1-", which does
                // not match a pin named "Image-Pin-12-…". Each matching pin is shown and the map
                // scrolls to it.
                if ( pin.name.Contains( "Image-Pin-" + orderedClans[currentDisplayedClanPin].ID + "-" ) )
                {
                    pin.gameObject.SetActive( true );
                    MoveMapToPin( pin );
                }
                else
                {
                    pin.gameObject.SetActive( false );
                }
            }
        }

        previousClanButton.SetActive( currentDisplayedClanPin > -2 );
        nextClanButton.SetActive( currentDisplayedClanPin < orderedClans.Count - 1 );
    }

    public Transform GetClanPin( Clan c )
    {
        foreach ( Transform pin in pinsParent )
        {
            if ( pin.name.Contains( "Image-Pin-" + c.ID + "-" ) )
                return pin;
        }
        // Null when no child's name carries the clan ID.
        return null;
    }

    public void MoveMapToPin( Transform pin )
    {
        var content = pinsParent.GetComponentInParent<ScrollRect>().content.gameObject;
        Vector2 from = content.transform.localPosition;
        Vector2 to = AcuteUtils.GetContentSnapPosTo( pinsParent.GetComponentInParent<ScrollRect>(), pin.GetComponent<RectTransform>() );
        // Earlier tweens on the content are cancelled so quick consecutive moves do not overlap.
        // The content's local position then eases from its current place to the snap target over
        // 0.25 s.
        LeanTween.cancel( content );
        LeanTween.value( content, ( Vector2 value ) =>
        {
            content.transform.localPosition = value;
        }, from, to, 0.25f ).setEase( LeanTweenType.easeInOutQuad );
    }

}
