/*
 * Stats and artwork URLs for one evolution level of a card, filled from server data through
 * SetData or left blank by the hidden constructor. SetSpecificData parses the ability and an
 * optional night ability, and GetCurrentAbility picks between them by time of day. When a battle
 * is running, it uses that battle's creation time.
 */
using System;
using UnityEngine;
using static RestClient;

public class CardEvo : ServerObject {

    protected int level;
    protected int power;
    protected int riftPower;
    protected int damage;
    protected Ability ability;
    protected Ability nightAbility;
    protected String HDURL;
    protected String nightHDURL;
    protected String normalURL;
    protected String nightNormalURL;
    protected String ILEHDURL;
    protected String nightILEHDURL;
    protected String ILENormalURL;
    protected String nightILENormalURL;
    protected String ILEMaskURL;
    protected String REHDURL;
    protected String nightREHDURL;
    protected String RENormalURL;
    protected String nightRENormalURL;


    public int Level { get => level; }
    public int Power { get => power; }
    public int RiftPower { get => riftPower; }
    public int Damages { get => damage; }
    public Ability Ability { get => ability; }
    public Ability NightAbility { get => nightAbility; }

    public String HDPictureURL { get => HDURL; }
    /// <summary>
    /// The night getters and ILEMaskPictureURL replace a null field with an empty string and store
    /// it, so these never return null. The other day getters return the field as is.
    /// </summary>
    public String HDPictureURLNight { get {
            if (nightHDURL == null)
                nightHDURL = "";
            return nightHDURL; } }
    public String NormalPictureURL { get => normalURL; }
    public String NormalPictureURLNight { get {
            if (nightNormalURL == null)
                nightNormalURL = "";
            return nightNormalURL; } }
    public String ILEHDPictureURL { get => ILEHDURL; }
    public String ILEHDPictureURLNight { get
        {
            if (nightILEHDURL == null)
                nightILEHDURL = "";
            return nightILEHDURL;
        } }
    public String ILENormalPictureURL { get => ILENormalURL; }
    public String ILENormalPictureURLNight { get
        {
            if (nightILENormalURL == null)
                nightILENormalURL = "";
            return nightILENormalURL;
        } }
    public String ILEMaskPictureURL { get
        {
            if (ILEMaskURL == null)
                ILEMaskURL = "";
            return ILEMaskURL;
        } }
    public String REHDPictureURL { get => REHDURL; }
    public String REHDPictureURLNight { get {
            if (nightREHDURL == null)
                nightREHDURL = "";
            return nightREHDURL; } }
    public String RENormalPictureURL { get => RENormalURL; }
    public String RENormalPictureURLNight { get {
            if (nightRENormalURL == null)
                nightRENormalURL = "";
            return nightRENormalURL; } }

    /// <summary>
    /// Level-1 placeholder with zero stats and empty URLs. ability, nightAbility, ILEMaskURL and
    /// the day and night RE URLs stay null; REHDPictureURL and RENormalPictureURL will return that
    /// null.
    /// </summary>
    public CardEvo(bool hidden) {
        this.level = 1;
        this.HDURL = "";
        this.nightHDURL = "";
        this.normalURL = "";
        this.nightNormalURL = "";
        this.ILEHDURL = "";
        this.nightILEHDURL = "";
        this.ILENormalURL = "";
        this.nightILENormalURL = "";
        this.riftPower = 0;
        this.power = 0;
        this.damage = 0;
    }

    /// <summary>
    /// The level comes from the caller, e.g. the key of the evos dictionary in CardData, not from
    /// data.
    /// </summary>
    public CardEvo(int l, Data data) {
        this.level = l;
        SetData(data);
    }

    protected override void SetSpecificData(String key, object value) {
        // Both abilities are built here, and base.SetSpecificData still receives every key, these
        // two included.
        if (key.Equals("ability")) {
            this.ability = new Ability(new Data(value), false);
        }
        else if(key.Equals("nightAbility")) {
            Data tempData = new Data(value);
            // An empty night ability dictionary is stored as null, which GetCurrentAbility reads
            // as having no night variant.
            if (tempData.GetData().Count > 0) {
                this.nightAbility = new Ability(new Data(value), false);
            }
            else {
                this.nightAbility = null;
            }
        }
        base.SetSpecificData(key, value);
    }

    /// <summary>
    /// Returns ability when there is no night ability. Otherwise it asks DaytimeMng.Instance, which
    /// must exist, whether it is day. It passes the current battle's creation time when BattleMng
    /// has a battle, or calls IsDay with no argument otherwise. nightAbility is returned only when
    /// that check says it is not day.
    /// </summary>
    public Ability GetCurrentAbility() {
        if (nightAbility == null)
            return ability;
        bool isDay;
        if (BattleMng.Instance != null && BattleMng.Instance.CurrentBattle != null)
            isDay = DaytimeMng.Instance.IsDay(BattleMng.Instance.CurrentBattle.CreationTime);
        else
            isDay = DaytimeMng.Instance.IsDay();
        if (!isDay)
            return nightAbility;
        return ability;
    }
}
