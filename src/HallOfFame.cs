/*
 * Holds a player's hall-of-fame standings in five categories, each a HOFElement with a score and a
 * rank. HallOfFame's SetSpecificData recognises five keys and wraps each one's value in a new Data
 * to build that category's HOFElement. Other keys are ignored, and a category stays null until its
 * key is handled.
 */
using System;

public class HOFElement : ServerObject
{
    private long score;
    private long rank;

    /// <summary>
    /// Score and Rank only read these fields back. Nothing in this class assigns them, so they hold
    /// whatever ServerObject's SetData leaves there, or 0.
    /// </summary>
    public long Score{ get { return score; } }
    public long Rank{ get { return rank; } }

    public HOFElement( Data data )
    {
        SetData( data );
    }
}

public class HallOfFame : ServerObject
{
    private HOFElement collectionHOF;
    private HOFElement battlePointsHOF;
    private HOFElement efcHOF;
    private HOFElement survivorHOF;
    private HOFElement tourneyHOF;

    public HOFElement CollectionHOF
    {
        get
        {
            return collectionHOF;
        }
    }

    public HOFElement BattlePointsHOF
    {
        get
        {
            return battlePointsHOF;
        }
    }

    public HOFElement EFCHOF
    {
        get
        {
            return efcHOF;
        }
    }

    public HOFElement SurvivorHOF
    {
        get
        {
            return survivorHOF;
        }
    }

    public HOFElement TourneyHOF
    {
        get
        {
            return tourneyHOF;
        }
    }


    public HallOfFame( Data data )
    {
        SetData(data);
    }

    /// <summary>
    /// Keys are matched exactly and case-sensitively, so a key such as "Collection" builds nothing.
    /// A repeated key replaces the earlier element.
    /// </summary>
    protected override void SetSpecificData( string key, object value )
    {
        if( key.Equals("collection") )
        {
            collectionHOF = new HOFElement(new Data(value));
        }
        else if ( key.Equals("battlePoints") )
        {
            battlePointsHOF = new HOFElement(new Data(value));
        }
        else if ( key.Equals("efc") )
        {
            efcHOF = new HOFElement(new Data(value));
        }
        else if ( key.Equals("survivor") )
        {
            survivorHOF = new HOFElement(new Data(value));
        }
        else if ( key.Equals("tourney") )
        {
            tourneyHOF = new HOFElement(new Data(value));
        }
    }
}
