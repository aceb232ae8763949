/*
 * Static wrappers for the server's crafting commands: each method builds a command name and an
 * optional body, sends it through API.DoSingleApiCall, and in the reply callback turns the Data
 * into Recipe, CauldronCraft or Reward objects before calling the caller's callback. If a reply
 * carries errors, every method returns early and the caller's callback is never invoked, so
 * callers get no signal of failure. StartRecipe also reloads the player before reporting back, so
 * its caller receives the currency value from before and after the call.
 */
using System;
using System.Collections.Generic;

public class CauldronHandler
{
	public static void GetRecipes(Action<List<Recipe>> onRecipesReceived)
	{
		API.DoSingleApiCall(
			new APICall("craft.recipes", null,
				(data, errors) =>
				{
					// Error replies end here silently; the callback below is skipped.
					if (errors != null && errors.HasErrors())
					{
						return;
					}

					List<Recipe> recipes = new List<Recipe>();
					
					List<object> recipesAsObject = data.Get("Recipes") as List<object>;
					foreach (object recipeAsObject in recipesAsObject)
					{
						recipes.Add(new Recipe(new Data(recipeAsObject)));
					}

					if (onRecipesReceived != null) onRecipesReceived(recipes);
				}));
	}

	public static void GetCollectionForRecipe(Recipe r, Action onRecipeCollectionLoaded)
	{
		string cmd = "craft.pool";

		Dictionary<string, object> body = new Dictionary<string, object>();
		// The pool request is keyed only by the recipe's ID.
		body.Add("recipeID", r.ID);

		API.DoSingleApiCall(
			new APICall(cmd, body,
				(data, errors) =>
				{
					if (errors != null && errors.HasErrors())
					{
						return;
					}

					// The reply is written into the passed Recipe itself, which is why the
					// callback takes no arguments; callers read r afterwards.
					r.SetData(data);

					if (onRecipeCollectionLoaded != null) onRecipeCollectionLoaded();
				}));
	}

	public static void StartRecipe(int recipeID, CardInCollection baseCharacter, List<CardInCollection> characters, Action<CauldronCraft, long, long> onRecipeStarted)
	{
		List<object> charactersDataAsObject = new List<object>();
		foreach (CardInCollection character in characters)
		{
			// Each selected character is sent as its state data, in list order.
			charactersDataAsObject.Add(character.GetStateData());
		}

		string cmd = "craft.start";

		Dictionary<string, object> body = new Dictionary<string, object>();
		body.Add("recipeID", recipeID);
		body.Add("charactersData", charactersDataAsObject);

		API.DoSingleApiCall(
			new APICall(cmd, body,
				(data, errors) =>
				{
					if (errors != null && errors.HasErrors())
					{
						return;
					}

					// Read before LoadPlayer replaces the player, so the callback can compare
					// values; for example, old 500 and new 450 show a drop of 50.
					long oldValleno = PlayerMng.Instance.Player.Valleno;

					CauldronCraft craft = null;
					// craft stays null when the reply has no "Craft" entry, and the callback still
					// fires with null.
					if (data.Exist("Craft")) craft = new CauldronCraft(new Data(data.Get("Craft")));

					// The callback waits until the player reload finishes, so newValleno reflects
					// the refreshed player.
					PlayerMng.Instance.LoadPlayer(CauldronView.Instance.gameObject, () =>
					{
						long newValleno = PlayerMng.Instance.Player.Valleno;
						if (onRecipeStarted != null) onRecipeStarted(craft, oldValleno, newValleno);
					});
				}));
	}

	public static void GetCurrentRecipe(Action<CauldronCraft> onCurrentRecipeReceived)
	{
		API.DoSingleApiCall(
			new APICall("craft.get", null,
				(data, errors) =>
				{
					if (errors != null && errors.HasErrors())
					{
						return;
					}

					CauldronCraft craft = null;
					// A null craft reaches the callback when the reply has no "Craft" entry.
					if (data.Exist("Craft")) craft = new CauldronCraft(new Data(data.Get("Craft")));

					if (onCurrentRecipeReceived != null) onCurrentRecipeReceived(craft);
				}));
	}

	public static void ClaimCurrentRecipe(Action<List<Reward>> onCurrentRecipeClaimed)
	{
		API.DoSingleApiCall(
			new APICall("craft.claim", null,
				(data, errors) =>
				{
					if (errors != null && errors.HasErrors())
					{
						return;
					}

					List<Reward> receivedRewards = new List<Reward>();
					List<object> rewardsAsObject = data.Get("Rewards") as List<object>;
					foreach (object rewardAsObject in rewardsAsObject)
					{
						receivedRewards.Add(new Reward(new Data(rewardAsObject)));
					}

					// The character update is optional: it is applied only if the key exists and
					// is non-null, the data has an "id", and that card is in the local collection;
					// otherwise it is skipped without notice.
					if (data.Exist("CollectionCharacter") && data.Get("CollectionCharacter") != null)
					{
						Data characterData = new Data(data.Get("CollectionCharacter"));
						if (characterData.Exist("id"))
						{
							int cID = characterData.Get<int>("id");
							if (CardsDB.Instance.CollectionCards.ContainsKey(cID))
							{
								// Updates the cached card's collection data in place.
								CardsDB.Instance.CollectionCards[cID].CollectionData.SetData(characterData);
							}
						}
					}

					if (onCurrentRecipeClaimed != null) onCurrentRecipeClaimed(receivedRewards);
				}));
	}
}
