using System;
using UnityEngine;

/// <summary>
/// Relationship data between characters.
/// </summary>
[Serializable]
public class CardRelation
{ 
	private int cardID;
	
    private int relationID;

    /// <summary>
    /// Character in relation with the current character.
    /// </summary>
	public Card Card
	{
		get
		{
			// Null while the collection is not loaded or when it holds no card with this ID.
			if (CardsDB.Instance.CollectionCards != null && CardsDB.Instance.CollectionCards.ContainsKey(cardID))
			{
				return CardsDB.Instance.CollectionCards[cardID];
			}
			else
			{
				return null;
			}
		}
	}

    /// <summary>
    /// Type of relation.
    /// </summary>
	public RELATION Relation
	{
		get
		{
			// The stored ID is cast without checking, so renumbering RELATION changes what every
			// stored ID means, and IDs outside 1 to 17 give an unnamed enum value.
			return (RELATION)relationID;
		}
	}

    /// <summary>
    /// Construct a CardRelation.
    /// </summary>
    /// <param name="cID">Character ID.</param>
    /// <param name="rID">Relation ID.</param>
    public CardRelation(int cID, int rID)
	{
		// No check is made here; the card is looked up on every read of Card, so it can appear
		// once the collection loads.
		cardID = cID;
		relationID = rID;
	}

    /// <summary>
    /// Returns the relationship as a string.
    /// </summary>
    /// <returns>Relationship as a string.</returns>
	public string GetRelationString()
	{
		// Unnamed values fall to the default branch and show as "Unknown".
		switch(Relation)
		{
			case RELATION.SON:
				return T._("Son");
			case RELATION.DAUGHTER:
				return T._("Daughter");
			case RELATION.BROTHER:
				return T._("Brother");
			case RELATION.SISTER:
				return T._("Sister");
			case RELATION.FATHER:
				return T._("Father");
			case RELATION.MOTHER:
				return T._("Mother");
			case RELATION.UNCLE:
				return T._("Uncle");
			case RELATION.AUNT:
				return T._("Aunt");
			case RELATION.GRANDFATHER:
				return T._("Grandfather");
			case RELATION.GRANDMOTHER:
				return T._("Grandmother");
			case RELATION.FRIEND:
				return T._("Friend");
			// ARCHENEMY is shown to players as "Rival".
			case RELATION.ARCHENEMY:
				return T._("Rival");
			case RELATION.RELATED:
				return T._("Related");
			case RELATION.CLOSEFRIEND:
				return T._("Close friend");
			case RELATION.LOVER:
				return T._("Lover");
			case RELATION.ALTEREGO:
				return T._("Alter ego");
			case RELATION.FORMERBOSS:
				return T._("Former Clan boss");
            default:
                return T._("Unknown");
        }
	}

    /// <summary>
    /// Relation types.
    /// </summary>
	public enum RELATION
	{
        /// <summary>
        /// Son.
        /// </summary>
		SON = 1,
        
        /// <summary>
        /// Daughter.
        /// </summary>
		DAUGHTER = 2,
		
        /// <summary>
        /// Brother.
        /// </summary>
		BROTHER = 3,

        /// <summary>
        /// Sister.
        /// </summary>
		SISTER = 4,
		
        /// <summary>
        /// Father.
        /// </summary>
		FATHER = 5,

        /// <summary>
        /// Mother.
        /// </summary>
		MOTHER = 6,

        /// <summary>
        /// Uncle.
        /// </summary>
		UNCLE = 7,

        /// <summary>
        /// Aunt.
        /// </summary>
		AUNT = 8,

        /// <summary>
        /// GrandFather.
        /// </summary>
		GRANDFATHER = 9,

        /// <summary>
        /// Grandmother.
        /// </summary>
		GRANDMOTHER = 10,

        /// <summary>
        /// Friend.
        /// </summary>
		FRIEND = 11,

        /// <summary>
        /// Archenemy.
        /// </summary>
		ARCHENEMY = 12,

        /// <summary>
        /// Related.
        /// </summary>
		RELATED = 13,

        /// <summary>
        /// Close Friend.
        /// </summary>
		CLOSEFRIEND = 14,

        /// <summary>
        /// Lover.
        /// </summary>
		LOVER = 15,

        /// <summary>
        /// Alter ego.
        /// </summary>
		ALTEREGO = 16,

        /// <summary>
        /// Former clan boss.
        /// </summary>
		FORMERBOSS = 17
	}
}
