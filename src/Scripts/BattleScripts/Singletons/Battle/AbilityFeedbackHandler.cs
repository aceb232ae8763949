/*
 * Decides whether a card's ability or bonus may take effect in the current battle round, and which
 * of the four ability and bonus slots in a matchup are cancelled by opposing stop effects.
 * IsAbilityRequirementsMet and IsAbilityInHandRequirementsMet chain the individual requirement
 * checks with short-circuit AND. Each check reads the side that isPlayerAbility selects from the
 * Battle. Several checks pass outright when that side holds a REMOVE_CONDITIONS card, which is
 * found by the same list scan the other Has* helpers use. GetStoppedAbilities filters the four
 * special actions through IsAbilityRequirementsMet, then resolves stop and protect interactions
 * recursively through ShouldAbilityBeStopped, which shares a per-call cache held in a static
 * field.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;

public class AbilityFeedbackHandler
{
    /// <summary>
    /// Results of ShouldAbilityBeStopped keyed by slot (0 player ability, 1 player bonus, 2
    /// opponent ability, 3 opponent bonus). GetStoppedAbilities replaces it before each set of
    /// queries, so that method must create it before any lookup; being static, it is shared by
    /// every caller.
    /// </summary>
    private static Dictionary<int, bool> checkedAbilitiesCache;

    /// <summary>
    /// Full check for an ability in play: all nine requirement checks must pass, evaluated left to
    /// right, so the first one that fails skips the rest. pillzPlayed feeds only the pillz check.
    /// </summary>
    public static bool IsAbilityRequirementsMet(Battle currentBattle, int infiltratedClanID, bool isPlayerAbility, AbilityData abilityData, int pillzPlayed)
    {
        if (IsPositionRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsPreviousRoundRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsCurrentRoundRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsIndexRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsClanRequirementMet(currentBattle, infiltratedClanID, isPlayerAbility, abilityData)
            && IsPreviousClanRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsOpponentClanRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsClanmatesCountLinkedRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsPillzPlayedRequirementMet(currentBattle, isPlayerAbility, abilityData, pillzPlayed))
            return true;

        return false;
    }

    /// <summary>
    /// Variant for a card still in hand: the pillz check applies only once the card has been
    /// played, and the current-round, index and opponent-clan checks, which all read the current
    /// round's cards, are left out.
    /// </summary>
    public static bool IsAbilityInHandRequirementsMet(Battle currentBattle, int infiltratedClanID, bool isPlayerAbility, AbilityData abilityData, bool played, int pillzPlayed)
    {
        if (played && !IsPillzPlayedRequirementMet(currentBattle, isPlayerAbility, abilityData, pillzPlayed))
            return false;

        if (IsPositionRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsPreviousRoundRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsClanRequirementMet(currentBattle, infiltratedClanID, isPlayerAbility, abilityData)
            && IsPreviousClanRequirementMet(currentBattle, isPlayerAbility, abilityData)
            && IsClanmatesCountLinkedRequirementMet(currentBattle, isPlayerAbility, abilityData))
            return true;

        return false;
    }

    /// <summary>
    /// Returns false only when the position, previous-round and current-round requirements are all
    /// ANY, there is no non-empty clan list and the ability is not clanmates-linked; any one of
    /// these being set makes it true. Previous-clan, opponent-clan, index and pillz settings are
    /// not considered.
    /// </summary>
    public static bool HasInHandRequirements(AbilityData abilityData)
    {
        if (abilityData.PositionRequirement == AbilitiesConfig.POSITION_REQUIREMENT.ANY
            && abilityData.PreviousRoundRequirement == AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.ANY
            && abilityData.CurrentRoundRequirement == AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.ANY
            && (abilityData.ClanRequirement == null || abilityData.ClanRequirement.Count <= 0) && abilityData.IsClanmatesCountLinked == false)
            return false;

        return true;
    }

    public static bool IsPositionRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData)
    {
        // A REMOVE_CONDITIONS card on the acting side waives this requirement entirely.
        if (HasRemoveConditions(isPlayerAbility ? currentBattle.Player : currentBattle.Opponent))
            return true;

        switch (abilityData.PositionRequirement)
        {
            case AbilitiesConfig.POSITION_REQUIREMENT.ANY:
                return true;
            // The attacker is the side holding courage this round: for the player that means
            // IsPlayerCourageThisRound is true, for the opponent that it is false; DEFENDER is the
            // reverse.
            case AbilitiesConfig.POSITION_REQUIREMENT.ATTACKER:
                return isPlayerAbility ? currentBattle.IsPlayerCourageThisRound : !currentBattle.IsPlayerCourageThisRound;
            case AbilitiesConfig.POSITION_REQUIREMENT.DEFENDER:
                return isPlayerAbility ? !currentBattle.IsPlayerCourageThisRound : currentBattle.IsPlayerCourageThisRound;
        }

        // Any enum value not listed counts as met.
        return true;
    }

    public static bool IsPreviousRoundRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData)
    {
        if (HasRemoveConditions(isPlayerAbility ? currentBattle.Player : currentBattle.Opponent))
            return true;

        // Null when this side has no previous card; WIN and LOSE then both fail, so LOSE is not
        // met merely because there was no prior round.
        CardInBattle previousCardInBattle = isPlayerAbility ? currentBattle.GetPreviousPlayerCardInBattle() : currentBattle.GetPreviousOpponentCardInBattle();

        switch (abilityData.PreviousRoundRequirement)
        {
            case AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.ANY:
                return true;
            case AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.WIN:
                return previousCardInBattle !=null ? previousCardInBattle.RoundWon : false;
            case AbilitiesConfig.PREVIOUS_ROUND_REQUIREMENT.LOSE:
                return previousCardInBattle != null ? !previousCardInBattle.RoundWon : false;
        }

        return true;
    }

    /// <summary>
    /// Reads both current cards without null checks, so both sides must have a card in play this
    /// round. Unlike the position and previous-round checks, a REMOVE_CONDITIONS card does not
    /// waive this one.
    /// </summary>
    public static bool IsCurrentRoundRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData)
    {
        CardInBattle currentCardInBattle = isPlayerAbility ? currentBattle.GetCurrentPlayerCardInBattle() : currentBattle.GetCurrentOpponentCardInBattle();
        CardInBattle otherCardInBattle = isPlayerAbility ? currentBattle.GetCurrentOpponentCardInBattle() : currentBattle.GetCurrentPlayerCardInBattle();

        // Tie-break presence is taken from the acting side's perspective: "current" is the acting
        // side, "opponent" is the other side.
        bool currentPlayerHasTieBreak = isPlayerAbility ? HasTieBreak(currentBattle.Player) : HasTieBreak(currentBattle.Opponent);
        bool currentOpponentHasTieBreak = isPlayerAbility ? HasTieBreak(currentBattle.Opponent) : HasTieBreak(currentBattle.Player);

        switch (abilityData.CurrentRoundRequirement)
        {
            case AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.ANY:
                return true;
            case AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.SURESHOT:
                // E.g. 10 attack against 5 meets it (10 >= 10); against 6 it fails (10 < 12).
                return currentCardInBattle.RoundAttack >= otherCardInBattle.RoundAttack * 2;
            case AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.PERFECT:
                // Subtracts the acting card's RoundPower from its RoundAttack and compares the
                // remainder with the other card's attack. With attack 10 and power 3, an opposing
                // 8 gives 7 < 8, which is met; an opposing 6 gives 7 > 6, which is not met; an
                // opposing 7 falls through to the tie rules below.
                if (currentCardInBattle.RoundAttack - currentCardInBattle.RoundPower < otherCardInBattle.RoundAttack)
                {
                    return true;
                }
                else if (currentCardInBattle.RoundAttack - currentCardInBattle.RoundPower == otherCardInBattle.RoundAttack)
                {
                    // On equality, a tie-break held only by the other side counts as met and one
                    // held only by the acting side as not met. If both or neither hold one, the
                    // card with the higher level meets it.
                    if (!currentPlayerHasTieBreak && currentOpponentHasTieBreak)
                    {
                        return true;
                    }
                    else if (currentPlayerHasTieBreak && !currentOpponentHasTieBreak)
                    {
                        return false;
                    }
                    else if (currentCardInBattle.Level > otherCardInBattle.Level)
                    {
                        return true;
                    }
                    else if (currentCardInBattle.Level == otherCardInBattle.Level)
                    {
                        // Equal levels: met only for the side without courage this round.
                        return isPlayerAbility ? !currentBattle.IsPlayerCourageThisRound : currentBattle.IsPlayerCourageThisRound;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            case AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.WIN:
                // Reads the acting card's stored RoundWon flag; nothing here computes it.
                return currentCardInBattle.RoundWon;
            case AbilitiesConfig.CURRENT_ROUND_REQUIREMENT.LOSE:
                return !currentCardInBattle.RoundWon;
        }

        return true;
    }

    /// <summary>
    /// SYMMETRY requires both current cards to sit at the same PosInBattle, and ASYMMETRY at
    /// different ones; as in the current-round check, both cards must exist.
    /// </summary>
    public static bool IsIndexRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData)
    {
        CardInBattle currentCardInBattle = isPlayerAbility ? currentBattle.GetCurrentPlayerCardInBattle() : currentBattle.GetCurrentOpponentCardInBattle();
        CardInBattle otherCardInBattle = isPlayerAbility ? currentBattle.GetCurrentOpponentCardInBattle() : currentBattle.GetCurrentPlayerCardInBattle();

        switch (abilityData.IndexRequirement)
        {
            case AbilitiesConfig.INDEX_REQUIREMENT.ANY:
                return true;
            case AbilitiesConfig.INDEX_REQUIREMENT.SYMMETRY:
                return currentCardInBattle.PosInBattle == otherCardInBattle.PosInBattle;
            case AbilitiesConfig.INDEX_REQUIREMENT.ASYMMETRY:
                return currentCardInBattle.PosInBattle != otherCardInBattle.PosInBattle;
        }

        return true;
    }

    public static bool IsClanRequirementMet(Battle currentBattle, int infiltratedClanID, bool isPlayerAbility, AbilityData abilityData)
    {
        // Checked before the remove-conditions waiver, so an EXTRA_ROUND ability with a
        // non-positive infiltrated clan ID fails even when conditions are removed.
        if (abilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.EXTRA_ROUND && infiltratedClanID <= 0)
            return false;

        if (HasRemoveConditions(isPlayerAbility ? currentBattle.Player : currentBattle.Opponent))
            return true;

        // A non-empty list must contain the infiltrated clan ID passed in; a null or empty list
        // means there is no clan requirement.
        if (abilityData.ClanRequirement != null && abilityData.ClanRequirement.Count > 0)
            return abilityData.ClanRequirement.Contains(infiltratedClanID);

        return true;
    }

    public static bool IsPreviousClanRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData)
    {
        // A null or empty list passes. With a list, a missing previous card fails; otherwise the
        // previous card's Clan.ID (not an infiltrated clan) must be in the list. No
        // remove-conditions waiver applies.
        if (abilityData.PreviousClanRequirement == null || abilityData.PreviousClanRequirement.Count <= 0)
            return true;

        CardInBattle previousCardInBattle = isPlayerAbility ? currentBattle.GetPreviousPlayerCardInBattle() : currentBattle.GetPreviousOpponentCardInBattle();
        if (previousCardInBattle == null)
            return false;

        return abilityData.PreviousClanRequirement.Contains(previousCardInBattle.Clan.ID);
    }

    public static bool IsOpponentClanRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData)
    {
        // Same shape as the previous-clan check, but tested against the ClanID of the other side's
        // current card.
        if (abilityData.OpponentClanRequirement == null || abilityData.OpponentClanRequirement.Count <= 0)
            return true;

        CardInBattle otherCardInBattle = isPlayerAbility ? currentBattle.GetCurrentOpponentCardInBattle() : currentBattle.GetCurrentPlayerCardInBattle();
        if (otherCardInBattle == null)
            return false;

        return abilityData.OpponentClanRequirement.Contains(otherCardInBattle.ClanID);
    }

    /// <summary>
    /// Passes when every card on the acting side shares one effective clan. A card's effective clan
    /// is its InfiltratedClanID unless that is -1, in which case it is its ClanID. An empty list
    /// passes.
    /// </summary>
    public static bool IsClanmatesCountLinkedRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData)
    {
        if (abilityData.IsClanmatesCountLinked == false)
            return true;

        int clanID = -1;
        List<CardInBattle> characterList = isPlayerAbility ? currentBattle.Player.CharacterList : currentBattle.Opponent.CharacterList;
        foreach (CardInBattle cardInBattle in characterList)
        {
            // -1 marks "no clan seen yet", so the first card sets the reference; if a card's
            // effective clan is itself -1, the next card becomes the reference instead.
            if (clanID == -1)
            {
                clanID = cardInBattle.InfiltratedClanID != -1 ? cardInBattle.InfiltratedClanID : cardInBattle.ClanID;
                continue;
            }

            // E.g. a reference of 3, taken from a card infiltrated into 3 with ClanID 5, is
            // matched by a non-infiltrated card of ClanID 3 but not by a card infiltrated into 5.
            if (cardInBattle.InfiltratedClanID != -1 ? clanID != cardInBattle.InfiltratedClanID : clanID != cardInBattle.ClanID)
                return false;
        }

        return true;
    }

    public static bool IsPillzPlayedRequirementMet(Battle currentBattle, bool isPlayerAbility, AbilityData abilityData, int pillzPlayed)
    {
        // A BetPillzLink of null or "no" means there is no pillz condition; any string other than
        // "more" or "less" also passes.
        if (abilityData.BetPillzLink == null || abilityData.BetPillzLink.Equals("no"))
            return true;

        // Both comparisons are strict: with ValueCondition 4, "more" needs at least 5 pillz and
        // "less" at most 3, and exactly 4 fails either way. The player and opponent branches apply
        // the same test.
        if (abilityData.BetPillzLink.Equals("more"))
        {
            if (isPlayerAbility)
            {
                if (pillzPlayed <= abilityData.ValueCondition)
                    return false;
            } else
            {
                if (pillzPlayed <= abilityData.ValueCondition)
                    return false;
            }
        } else if (abilityData.BetPillzLink.Equals("less"))
        {
            if (isPlayerAbility)
            {
                if (pillzPlayed >= abilityData.ValueCondition)
                    return false;
            }
            else
            {
                if (pillzPlayed >= abilityData.ValueCondition)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Scans only each card's Ability (not its Bonus) and stops at the first match; an empty
    /// CharacterList gives false. The Has* helpers below work the same way for their own special
    /// action.
    /// </summary>
    public static bool HasTieBreak(PlayerInBattle playerInBattle)
    {
        foreach (CardInBattle cardInBattle in playerInBattle.CharacterList)
        {
            if (cardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.TIE_BREAK)
                return true;
        }

        return false;
    }

    public static bool HasRemoveConditions(PlayerInBattle playerInBattle)
    {
        foreach (CardInBattle cardInBattle in playerInBattle.CharacterList)
        {
            if (cardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.REMOVE_CONDITIONS)
                return true;
        }

        return false;
    }

    public static bool HasRandomAbilities(PlayerInBattle playerInBattle)
    {
        foreach (CardInBattle cardInBattle in playerInBattle.CharacterList)
        {
            if (cardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.RANDOM_ABILITIES)
                return true;
        }

        return false;
    }

    public static bool HasActivateAllBonuses(PlayerInBattle playerInBattle)
    {
        foreach (CardInBattle cardInBattle in playerInBattle.CharacterList)
        {
            if (cardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.ACTIVATE_ALL_BONUSES)
                return true;
        }

        return false;
    }

    public static bool HasOverdose(PlayerInBattle playerInBattle)
    {
        foreach (CardInBattle cardInBattle in playerInBattle.CharacterList)
        {
            if (cardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.OVERDOSE)
                return true;
        }

        return false;
    }

    public static bool HasCancelMinMaxAbility(PlayerInBattle playerInBattle)
    {
        foreach (CardInBattle cardInBattle in playerInBattle.CharacterList)
        {
            if (cardInBattle.Ability.AbilityData.SpecialAction == AbilitiesConfig.SPECIAL_ACTION.CANCEL_MIN_MAX)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// Same arithmetic as the PERFECT requirement, but on equal values a tie-break card on either
    /// side makes it false, instead of deciding by which side holds it. After that the higher level
    /// wins, and equal levels favour the side without courage.
    /// </summary>
    public static bool IsPerfectPillz(Battle currentBattle, bool isPlayer)
    {
        CardInBattle currentCardInBattle = isPlayer ? currentBattle.GetCurrentPlayerCardInBattle() : currentBattle.GetCurrentOpponentCardInBattle();
        CardInBattle otherCardInBattle = isPlayer ? currentBattle.GetCurrentOpponentCardInBattle() : currentBattle.GetCurrentPlayerCardInBattle();

        bool currentPlayerHasTieBreak = isPlayer ? HasTieBreak(currentBattle.Player) : HasTieBreak(currentBattle.Opponent);
        bool currentOpponentHasTieBreak = isPlayer ? HasTieBreak(currentBattle.Opponent) : HasTieBreak(currentBattle.Player);

        if (currentCardInBattle.RoundAttack - currentCardInBattle.RoundPower < otherCardInBattle.RoundAttack)
        {
            return true;
        }
        else if (currentCardInBattle.RoundAttack - currentCardInBattle.RoundPower == otherCardInBattle.RoundAttack)
        {
            if (currentPlayerHasTieBreak || currentOpponentHasTieBreak)
            {
                return false;
            }
            else if (currentCardInBattle.Level > otherCardInBattle.Level)
            {
                return true;
            }
            else if (currentCardInBattle.Level == otherCardInBattle.Level)
            {
                return isPlayer ? !currentBattle.IsPlayerCourageThisRound : currentBattle.IsPlayerCourageThisRound;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public static bool IsTieBreak(Battle currentBattle)
    {
        return (HasTieBreak(currentBattle.Player) || HasTieBreak(currentBattle.Opponent));
    }

    /// <summary>
    /// Same test as the SURESHOT requirement: at least double the other card's RoundAttack.
    /// </summary>
    public static bool IsKillshot(Battle currentBattle, bool isPlayer)
    {
        CardInBattle currentCardInBattle = isPlayer ? currentBattle.GetCurrentPlayerCardInBattle() : currentBattle.GetCurrentOpponentCardInBattle();
        CardInBattle otherCardInBattle = isPlayer ? currentBattle.GetCurrentOpponentCardInBattle() : currentBattle.GetCurrentPlayerCardInBattle();

        return currentCardInBattle.RoundAttack >= otherCardInBattle.RoundAttack * 2;
    }

    /// <summary>
    /// Returns four flags in slot order 0 player ability, 1 player bonus, 2 opponent ability, 3
    /// opponent bonus, where true means that slot is stopped. Reads the battle from BattleMng
    /// rather than taking it as a parameter.
    /// </summary>
    public static List<bool> GetStoppedAbilities(CardInBattle playerCard, CardInBattle opponentCard)
    {
        List<bool> stoppedAbilities = new List<bool>();

        AbilitiesConfig.SPECIAL_ACTION playerAbilitySpecialAction = AbilitiesConfig.SPECIAL_ACTION.NONE;
        AbilitiesConfig.SPECIAL_ACTION playerBonusSpecialAction = AbilitiesConfig.SPECIAL_ACTION.NONE;
        AbilitiesConfig.SPECIAL_ACTION opponentAbilitySpecialAction = AbilitiesConfig.SPECIAL_ACTION.NONE;
        AbilitiesConfig.SPECIAL_ACTION opponentBonusSpecialAction = AbilitiesConfig.SPECIAL_ACTION.NONE;

        // A slot whose data is null or whose requirements are not met contributes NONE, so it can
        // neither stop nor protect anything.
        if (playerCard.Ability.AbilityData != null && IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, playerCard.InfiltratedClanID, true, playerCard.Ability.AbilityData, playerCard.PillzUsed))
            playerAbilitySpecialAction = playerCard.Ability.AbilityData.SpecialAction;
        if (playerCard.Bonus.AbilityData != null && IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, playerCard.InfiltratedClanID, true, playerCard.Bonus.AbilityData, playerCard.PillzUsed))
            playerBonusSpecialAction = playerCard.Bonus.AbilityData.SpecialAction;

        if (opponentCard.Ability.AbilityData != null && IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, opponentCard.InfiltratedClanID, false, opponentCard.Ability.AbilityData, opponentCard.PillzUsed))
            opponentAbilitySpecialAction = opponentCard.Ability.AbilityData.SpecialAction;
        if (opponentCard.Bonus.AbilityData != null && IsAbilityRequirementsMet(BattleMng.Instance.CurrentBattle, opponentCard.InfiltratedClanID, false, opponentCard.Bonus.AbilityData, opponentCard.PillzUsed))
            opponentBonusSpecialAction = opponentCard.Bonus.AbilityData.SpecialAction;

        // A fresh cache for each call keeps results from an earlier matchup from being reused.
        // Within this call, later queries reuse answers worked out during earlier recursion.
        checkedAbilitiesCache = new Dictionary<int, bool>();

        stoppedAbilities.Add(ShouldAbilityBeStopped(0, playerAbilitySpecialAction, playerBonusSpecialAction, opponentAbilitySpecialAction, opponentBonusSpecialAction));
        stoppedAbilities.Add(ShouldAbilityBeStopped(1, playerAbilitySpecialAction, playerBonusSpecialAction, opponentAbilitySpecialAction, opponentBonusSpecialAction));
        stoppedAbilities.Add(ShouldAbilityBeStopped(2, playerAbilitySpecialAction, playerBonusSpecialAction, opponentAbilitySpecialAction, opponentBonusSpecialAction));
        stoppedAbilities.Add(ShouldAbilityBeStopped(3, playerAbilitySpecialAction, playerBonusSpecialAction, opponentAbilitySpecialAction, opponentBonusSpecialAction));

        return stoppedAbilities;
    }
    
    /// <summary>
    /// A slot is stopped when an opposing slot with the matching STOP action is not itself stopped,
    /// unless the protecting partner slot on its own side is not stopped. Player slots are stopped
    /// by opponent slots 2 and 3, and vice versa; an ability slot protects its bonus slot, and the
    /// bonus slot protects the ability slot.
    /// </summary>
    private static bool ShouldAbilityBeStopped(int checkIndex, AbilitiesConfig.SPECIAL_ACTION pASA, AbilitiesConfig.SPECIAL_ACTION pBSA, AbilitiesConfig.SPECIAL_ACTION oASA, AbilitiesConfig.SPECIAL_ACTION oBSA)
    {
        if (checkedAbilitiesCache.ContainsKey(checkIndex))
            return checkedAbilitiesCache[checkIndex];

        // A placeholder of false is stored before recursing so that cycles end: a slot asked about
        // again while it is still being evaluated counts as not stopped. E.g. if both abilities
        // are STOP_ABILITY, querying 0 asks 2, which asks 0, gets false and so stops 2; slot 0
        // then sees that 2 is stopped and stays unstopped, so the slot queried first wins.
        checkedAbilitiesCache.Add(checkIndex, false);
        
        switch (checkIndex)
        {
            case 0:
                if (pBSA.Equals(AbilitiesConfig.SPECIAL_ACTION.PROTECT_ABILITY))
                    if (!ShouldAbilityBeStopped(1, pASA, pBSA, oASA, oBSA))
                        return false;
                if (oASA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_ABILITY))
                    if (!ShouldAbilityBeStopped(2, pASA, pBSA, oASA, oBSA))
                    {
                        // A true result must overwrite the placeholder so that later queries see
                        // it; false results simply keep the placeholder.
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }

                if (oBSA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_ABILITY))
                    if (!ShouldAbilityBeStopped(3, pASA, pBSA, oASA, oBSA))
                    {
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }

                return false;
            case 1:
                if (pASA.Equals(AbilitiesConfig.SPECIAL_ACTION.PROTECT_BONUS))
                    if (!ShouldAbilityBeStopped(0, pASA, pBSA, oASA, oBSA))
                        return false;
                if (oASA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_BONUS))
                    if (!ShouldAbilityBeStopped(2, pASA, pBSA, oASA, oBSA))
                    {
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }

                if (oBSA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_BONUS))
                    if (!ShouldAbilityBeStopped(3, pASA, pBSA, oASA, oBSA))
                    {
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }

                return false;
            case 2:
                if (oBSA.Equals(AbilitiesConfig.SPECIAL_ACTION.PROTECT_ABILITY))
                    if (!ShouldAbilityBeStopped(3, pASA, pBSA, oASA, oBSA))
                        return false;
                if (pASA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_ABILITY))
                    if (!ShouldAbilityBeStopped(0, pASA, pBSA, oASA, oBSA))
                    {
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }

                if (pBSA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_ABILITY))
                    if (!ShouldAbilityBeStopped(1, pASA, pBSA, oASA, oBSA))
                    {
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }

                return false;
            case 3:
                if (oASA.Equals(AbilitiesConfig.SPECIAL_ACTION.PROTECT_BONUS))
                    if (!ShouldAbilityBeStopped(2, pASA, pBSA, oASA, oBSA))
                        return false;
                if (pASA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_BONUS))
                    if (!ShouldAbilityBeStopped(0, pASA, pBSA, oASA, oBSA))
                    {
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }
                    

                if (pBSA.Equals(AbilitiesConfig.SPECIAL_ACTION.STOP_BONUS))
                    if (!ShouldAbilityBeStopped(1, pASA, pBSA, oASA, oBSA))
                    {
                        checkedAbilitiesCache[checkIndex] = true;
                        return true;
                    }

                return false;
        }

        // Indices outside 0-3 are never stopped.
        return false;
    }
}
