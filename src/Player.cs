/*
 * Models a player profile loaded from server data: identity, progression, currencies, contact and
 * security settings, club, social flags, hall of fame, certificates and avatar frames. Most fields
 * are exposed as read-only properties. SetSpecificData builds the nested objects (Club, XPReserve,
 * HallOfFame) and converts keys whose shape needs it. The Sync methods copy the current level,
 * grade and league into Old* fields, which keep those values until the next Sync call. The
 * certificate helpers search the immortal and rampage lists by character ID.
 */
using System;
using System.Collections.Generic;

public class Player : ServerObject, ICloneable
{
    protected int aao;
    protected string name;
    protected string grade;
    protected int level;
    protected long valleno;
    protected long credits;
    protected string pictureURL;
    /// <summary>
    /// Defaults to "none" when no frame is loaded. GetBestFrame returns the same string when
    /// nothing else fits.
    /// </summary>
    protected string avatarFrame = "none";
    protected int EFCLeague;
    protected int currentLevelPoints;
    protected int nextLevelPoints;
    protected string email;
    protected bool isPasswordSet;
    protected bool isConfirmed;
    protected string number;
    protected string bio;
    protected Club club;
    protected bool isNPC;
    protected string npcName;
    protected bool isTutorialDone;
    protected long battlePoints;
    protected int certificationLevel;
    protected XPReserve xpReserve;
    protected bool following;
    protected bool followed;
    protected string status;
    protected bool isArtist;
    protected bool isContentCreator;
    protected int maxDecks;
    protected int oldXP;
    protected int oldXPMax;
    protected int oldLevel;
    protected string oldGrade;
    protected int oldEFCLeague;
    protected string country;
    protected bool available;
    protected HallOfFame hallOfFame;

    protected List<CardCertificate> immortalCertificates;

    protected List<CardCertificate> rampageCertificates;
    protected bool showUrbanniversaryPopup;
    protected List<string> availableAvatarFrames;

    public int ID
    {
        get
        {
            return aao;
        }
    }

    public string Name
    {
        get
        {
            // NPC profiles, which are marked by the Tutorial key, report npcName instead of name.
            if (isNPC)
                return npcName;

            return name;
        }
    }

    public string Grade
    {
        get
        {
            return grade;
        }
    }

    public int LevelNumber
    {
        get{return level;}
    }

    public string DisplayedLevel
    {
        get
        {
            return TextUtils.ToDisplayedLevel(level, true);
        }
    }

    public long Valleno
    {
        get{return valleno;}
    }

    public long Credits
    {
        get { return credits; }
        set { credits = value; }
    }

    public string PictureURL
    {
        get{return pictureURL;}
    }

    public int EFCleague
    {
        get{return EFCLeague;}
    }

    public int CurrentLevelPoints
    {
        get { return currentLevelPoints; }
    }

    public int NextLevelPoints
    {
        get { return nextLevelPoints; }
    }

    public string Email
    {
        get{return email;}
        set{ email = value; }
    }

    public bool IsPasswordSet
    {
        get { return isPasswordSet; }
        set { isPasswordSet = value; }
    }

    public bool IsConfirmed
    {
        get
        {
            return isConfirmed;
        }
    }

    public string Number
    {
        get{return number;}
        set{number = value; }
    }

    public bool Has2FA
    {
        get
        {
            // True only for a non-null, non-empty number, so an empty string counts as no second
            // factor.
            return number != null && number.Length > 0;
        }
    }

    public string Bio
    {
        get { return bio; }
        set { bio = value; }
    }

    public Club Club
    {
        get{return club;}
    }

    public bool IsNPC
    {
        get
        {
            return isNPC;
        }
    }

    public string NPCName
    {
        get
        {
            return npcName;
        }
    }

    public bool IsTutorialDone
    {
        get
        {
            return isTutorialDone;
        }
    }

    public long BattlePoints
    {
        get { return battlePoints; }
    }

    public int CertificationLevel
    {
        get 
        { 
            // A recognised status overrides the stored level: status "moderator" yields 4 even if
            // certificationLevel is 1. Any other status, including null, returns
            // certificationLevel.
            switch( status )
            {
                case "topplayer":
                    return 3;

                case "moderator":
                    return 4;

                case "admin":
                    return 5;

                default:
                    return certificationLevel;
            }                        
        }
    }

    public int MaxDecks
    {
        get
        {
            return maxDecks;
        }
    }

    public XPReserve XPReserve
    {
        get { return xpReserve; }
    }

    public bool Following
    {
        get
        {
            return following;
        }
        set
        {
            following = value;
        }
    }

    public bool Followed
    {
        get
        {
            return followed;
        }
        set
        {
            followed = value;
        }
    }

    public string Status
    {
       get
        {
            return status;
        }
    }

    public bool IsArtist
    {
        get
        {
            return isArtist;
        }
    }

    public bool IsContentCreator
    {
        get
        {
            return isContentCreator;
        }
    }

    public int OldXP
    {
        get { return oldXP; }
    }

    public int OldXPMax
    {
        get { return oldXPMax; }
    }

    public int OldLevel
    {
        get { return oldLevel; }
    }

    public string OldGrade
    {
        get 
        {
            return oldGrade; 
        }
    }

    public int OldEFCLeague
    {
        get { return oldEFCLeague; }
    }

    public string Country
    {
        get{ return country; }
    }

    public bool IsAvailable
    {
        get
        {
            return available;
        }
        set
        {
            available = value;
        }
    }

    public HallOfFame HallOfFame
    {
        get { return hallOfFame; }
    }

    public List<CardCertificate> ImmortalCertificates
    {
        get { return immortalCertificates; }
        set { immortalCertificates = value; }
    }

    public List<CardCertificate> RampageCertificates
    {
        get { return rampageCertificates; }
        set { rampageCertificates = value; }
    }

    public string AvatarFrame
    {
        get
        {
            return avatarFrame;
        }
    }

    public bool ShowUrbanniversaryPopup
    {
        get
        {
            return showUrbanniversaryPopup;
        }
        set
        {
            showUrbanniversaryPopup = value;
        }
    }

    public List<string> AvailableAvatarFrames
    {
        get
        {
            // The first read on which "best" is missing inserts it at index 0, changing the stored
            // list itself; later reads find it and leave the list as is. The list must already be
            // loaded, because it is used without a null check.
            if (!availableAvatarFrames.Contains("best"))
            {
                availableAvatarFrames.Insert(0, "best");
            }
            return availableAvatarFrames;
        }
    }

    public Player(int i, string n)
    {
        aao = i;
        name = n;
    }

    /// <summary>
    /// Placeholder player with ID 0 and name "???".
    /// </summary>
    public Player(bool hidden)
    {
        aao = 0;
        name = "???";
    }

    public Player(Data data)
    {
        SetData(data);
    }

    /// <summary>
    /// Keys are matched exactly and case-sensitively, and none are forwarded to the base hook.
    /// </summary>
    protected override void SetSpecificData(string key, object value)
    {
        if (key.Equals("id"))
        {
            // Convert.ToInt32 accepts whatever numeric type the parsed data holds.
            aao = Convert.ToInt32(value);
            return;
        }
        else if (key.Equals("Club"))
        {
            club = new Club(new Data(value));
            return;
        }
        else if (key.Equals("Tutorial"))
        {
            // Any Tutorial entry marks the profile as an NPC, even one without a name.
            // isTutorialDone and npcName are each read only when present.
            isNPC = true;
            Data data = new Data(value);

            if (data.Exist("isTutorialDone"))
                isTutorialDone = data.Get<bool>("isTutorialDone");

            if (data.Exist("name"))
            {
                npcName = data.Get<string>("name");
                return;
            }
        }
        else if (key.Equals("rankings"))
        {
            Dictionary<string, object> dict = value as Dictionary<string, object>;
            // Expects rankings to be a dictionary that holds an efc dictionary with a league
            // value; only that league is kept.
            Dictionary<string, object> objEfc = dict["efc"] as Dictionary<string, object>;
            EFCLeague = Convert.ToInt32(objEfc["league"]);
            return;
        }
        else if (key.Equals("XPReserve"))
        {
            xpReserve = new XPReserve(new Data(value));

            return;
        }
        else if (key.Equals("hallsOfFame"))
        {
            hallOfFame = new HallOfFame(new Data(value));
            return;
        }
        else if (key.Equals("availableAvatarFrames"))
        {
            availableAvatarFrames = new List<string>();
            List<object> l = value as List<object>;

            // Each element is stored in its ToString form, so numbers are kept as their text.
            foreach (object obj in l)
            {
                availableAvatarFrames.Add(obj.ToString());
            }
        }
    }

    public void SyncXpAndLevel()
    {
        oldXP = currentLevelPoints;
        oldXPMax = nextLevelPoints;
        oldLevel = level;
    }

    public void SyncGrade()
    {
        oldGrade = grade;
    }

    public void SyncLeague()
    {
        oldEFCLeague = EFCLeague;
    }

    public object Clone()
    {
        // MemberwiseClone is shallow: the copy shares Club, XPReserve, HallOfFame and the
        // certificate and frame lists with the original.
        return MemberwiseClone();
    }

    public int GetMinImmortalNumberCertificateForCard( int cID )
    {
        // 999 means no match yet. The result is the smallest serial held for cID, but only when it
        // lies in 1..10. Serials 7 and 3 give 3, a lone 15 gives 0, no match leaves 999 and gives
        // 0, and a null list gives 0.
        int min = 999;

        if( immortalCertificates == null )
            return 0;

        foreach( CardCertificate certif in immortalCertificates )
        {
            if( cID == certif.CharacterID )
            {
                if( certif.Serial < min )
                    min = certif.Serial;
            }
        }

        if( min > 0 && min <= 10 )
            return min;
        else
            return 0;
    }

    public List<int> GetAllImmortalNumbersCertificatesForCard( int cID )
    {
        // Returns each serial held for cID once, in first-seen order, or an empty list when there
        // is none.
        List<int> res = new List<int>();

        if( immortalCertificates != null )
        {
            foreach( CardCertificate certif in immortalCertificates )
            {
                if( cID == certif.CharacterID )
                {
                    if( !res.Contains( certif.Serial ) )
                        res.Add( certif.Serial );
                }
            }
        }

        return res;
    }

    public int GetMinRampageNumberCertificateForCard( int cID )
    {
        // Same search as the immortal version but with no 1..10 limit: serials 42 and 17 give 17.
        // The sentinel left when nothing matches becomes 0.
        int min = 999999999;

        if( rampageCertificates == null )
            return 0;

        foreach( CardCertificate certif in rampageCertificates )
        {
            if( cID == certif.CharacterID )
            {
                if( certif.Serial < min )
                    min = certif.Serial;
            }
        }

        if( min == 999999999 )
            min = 0;

        return min;
    }

    public List<int> GetAllRampageNumbersCertificatesForCard( int cID )
    {
        List<int> res = new List<int>();

        if( rampageCertificates != null )
        {
            foreach( CardCertificate certif in rampageCertificates )
            {
                if( cID == certif.CharacterID )
                {
                    if( !res.Contains( certif.Serial ) )
                        res.Add( certif.Serial );
                }
            }
        }

        return res;
    }

    public string GetBestFrame(){
        // Expects grade to be non-null. A grade whose lowercase form is an available frame is
        // returned first; otherwise level 1000 or more gives "lvl1000", and anything else gives
        // "none".
        if(AvatarPrefab.AVAILABLE_FRAMES.Contains(grade.ToLower()))
            return grade.ToLower();

        if(level >= 1000)
            return "lvl1000";

        return "none";
    }
}
