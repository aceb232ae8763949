/*
 * Wraps the messaging, notification and follow calls as static methods. Each sends one APICall
 * through API.DoSingleApiCall and turns the reply into Conversation, Message, Notification, Player
 * or Reward objects for an optional callback. Paged loaders take a page index from the caller and
 * report whether another page exists, either from the server's hasNextPage flag or, for
 * notifications, from the page size. Most handlers show the first server error in a popup and skip
 * the callback. Outgoing subjects and bodies are Base64 encoded and flagged with encoded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;

public class CommunityHandler : MonoBehaviour
{
	/// <summary>
	/// Loads one page of ten conversations; the bool passed on is the server's hasNextPage.
	/// </summary>
	public static void LoadConversations(Action<List<Conversation>, bool> onConversationsLoaded, int page)
	{
		APICall apiCall = new APICall("messaging.conversations", new Dictionary<string,object>()
		{
			{ "page", page},
			{ "nbPerPage", 10},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onConversationsLoaded != null)
			{
				List<Conversation> conversations = new List<Conversation>();
				foreach(System.Object conversation in data.Get<List<System.Object>>("conversations"))
				{
					conversations.Add(new Conversation(new Data(conversation)));
				}

				onConversationsLoaded(conversations, data.Get<bool>("hasNextPage"));
			}
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void LoadMessages(Conversation conversation, Action onMessagesLoaded)
	{
		// Fetches only page 0 with up to 100 messages, so a conversation holds at most 100
		// messages here.
		APICall apiCall = new APICall("messaging.conversationMessages", new Dictionary<string,object>()
		{
			{ "conversationID", conversation.ConversationID},
			{ "page", 0},
			{ "nbPerPage", 100},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			// Without a callback the reply is not parsed and conversation.Messages stays
			// unchanged.
			if(onMessagesLoaded != null)
			{
				List<Message> messages = new List<Message>();
				foreach(System.Object message in data.Get<List<System.Object>>("messages"))
				{
					messages.Add(new Message(new Data(message)));
				}

				// Replaces any earlier list on the conversation; onMessagesLoaded takes no
				// arguments and reads conversation.Messages.
				conversation.Messages = messages;

				onMessagesLoaded();
			}
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void ReplyTo(Conversation conversation, string reply, Action onReplySent)
	{
		// Replies go to the other player's ID inside the existing conversation, reusing its
		// subject.
		APICall apiCall = new APICall("messaging.send", new Dictionary<string,object>()
		{
			{ "toIDOrLogin", conversation.OtherPlayer.ID},
			{ "subject", TextUtils.Base64Encode(conversation.Subject)},
			{ "body", TextUtils.Base64Encode(reply)},
			{ "conversationID", conversation.ConversationID},
			{ "encoded", true},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onReplySent != null)
				onReplySent();
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void SendNewMessage(string subject, string reply, string targetName, Action onReplySent)
	{
		// A new message is addressed by the given name passed as toIDOrLogin and carries no
		// conversationID.
		APICall apiCall = new APICall("messaging.send", new Dictionary<string,object>()
		{
			{ "toIDOrLogin", targetName},
			{ "subject", TextUtils.Base64Encode(subject)},
			{ "body", TextUtils.Base64Encode(reply)},
			{ "encoded", true},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onReplySent != null)
				onReplySent();
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	public static void LoadNotifications(Action<List<Notification>, bool> onNotificationsLoaded, int page)
	{
		APICall apiCall = new APICall("notifications.get", new Dictionary<string,object>()
		{
			{ "page", page},
			{ "nbPerPage", 10},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			List<Notification> notifications = new List<Notification>();

			foreach(System.Object notification in (data.Get("Notifications") as List<System.Object>))
			{
				notifications.Add(new Notification(new Data(notification)));
			}

			// The next-page flag is inferred from the page size: 10 entries give true and 7 give
			// false, so a final page of exactly 10 still reports true.
			if(onNotificationsLoaded != null)
				onNotificationsLoaded(notifications, notifications.Count >= 10);

		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void LoadFollowers(Action<List<Player>, bool> onFollowersLoaded, int page)
	{
		// Followers come 50 per page, with hasNextPage taken from the server.
		APICall apiCall = new APICall("spot.followers", new Dictionary<string,object>()
		{
			{ "page", page},
			{ "nbPerPage", 50},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onFollowersLoaded != null)
			{
				List<Player> followers = new List<Player>();
				foreach(System.Object follower in data.Get<List<System.Object>>("Followers"))
				{
					followers.Add(new Player(new Data(follower)));
				}

				onFollowersLoaded(followers, data.Get<bool>("hasNextPage"));
			}
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void LoadFollowed(Action<List<Player>, bool> onFollowedLoaded, int page)
	{
		// Same paging as LoadFollowers, reading the Followed list instead.
		APICall apiCall = new APICall("spot.followed", new Dictionary<string,object>()
		{
			{ "page", page},
			{ "nbPerPage", 50},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}
			
			if(onFollowedLoaded != null)
			{
				List<Player> followed = new List<Player>();
				foreach(System.Object follower in data.Get<List<System.Object>>("Followed"))
				{
					followed.Add(new Player(new Data(follower)));
				}

				onFollowedLoaded(followed, data.Get<bool>("hasNextPage"));
			}
		}, null);

		API.DoSingleApiCall(apiCall);
	}

	public static void FollowPlayer(Player player, Action onPlayerFollowed)
	{
		// Only the player's ID is sent; follow and unfollow differ only in the method name.
		APICall apiCall = new APICall("spot.follow", new Dictionary<string,object>()
		{
			{ "id", player.ID},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onPlayerFollowed != null)
				onPlayerFollowed();
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	public static void UnfollowPlayer(Player player, Action onPlayerUnfollowed)
	{
		APICall apiCall = new APICall("spot.unfollow", new Dictionary<string,object>()
		{
			{ "id", player.ID},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}
			
			if(onPlayerUnfollowed != null)
				onPlayerUnfollowed();
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	public static void DeleteConversations(List<long> conversationsIDs, Action onConversationsDeleted)
	{
		// The whole ID list goes in one request.
		APICall apiCall = new APICall("messaging.deleteConversations", new Dictionary<string,object>()
		{
			{ "conversationsIDs", conversationsIDs},
		}, (data, errors) => {
			if(errors != null && errors.HasErrors())
			{
				GenericPopupView.Instance.Show(T._("Error"), errors.Errors[0].Message);
				return;
			}

			if(onConversationsDeleted != null)
				onConversationsDeleted();
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	public static void DeleteNotifications(List<int> notificationsIDs, Action onNotificationsDeleted)
	{
		APICall apiCall = new APICall("notifications.delete", new Dictionary<string,object>()
		{
			{ "notificationsIDs", notificationsIDs},
		}, (data, errors) => {
			if(onNotificationsDeleted != null)
				onNotificationsDeleted();
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}

	public static void GetNotificationRewards(int notificationsID, Action<List<Reward>> onRewardsLoaded)
	{
		APICall apiCall = new APICall("notifications.notificationRewards", new Dictionary<string,object>()
		{
			{ "id", notificationsID},
		}, (data, errors) => {
			// Rewards start empty, so a reply without Rewards passes an empty list.
			List<Reward> rewards = new List<Reward>();

			if(data.Exist("Rewards"))
			{
				foreach(System.Object r in data.Get("Rewards") as List<System.Object>)
				{
					rewards.Add(new Reward(new Data(r)));
				}
			}

			if(onRewardsLoaded != null)
				onRewardsLoaded(rewards);
		}, null);
		
		API.DoSingleApiCall(apiCall);
	}
}
