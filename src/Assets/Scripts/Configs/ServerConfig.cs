/*
 * Builds the server addresses the client connects to. When the SERVER_URL environment variable is
 * set, the API bases, the website, the status URL and the socket host all come from it. Otherwise
 * fixed hosts are used, with a dev branch chosen by IsDevBuild. The class also holds path suffixes
 * to append to these bases, along with the request method, the timeout and an account-type enum.
 * The properties read the environment on every access, so nothing is cached.
 */
using UnityEngine;

public class ServerConfig
{
    public const int SOCKET_PORT = 8000;

    // The server's base address (e.g. http://127.0.0.1:8765/) when the environment names one; the socket listens on the next port.
    static string ServerUrl => System.Environment.GetEnvironmentVariable("SERVER_URL")?.TrimEnd('/') + "/";
    /// <summary>
    /// This tests the raw variable, so a set but empty value counts as unset and the fixed hosts
    /// are used.
    /// </summary>
    static bool HasServerUrl => !string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("SERVER_URL"));

    /// <summary>
    /// With SERVER_URL set, the status endpoint is the classic API base plus STATUS_SUFFIX_URL, so
    /// a base of X/ gives X/api/clientdata/.
    /// </summary>
    public static string STATUS_URL => HasServerUrl ? CLASSIC_API_URL + STATUS_SUFFIX_URL : "https://www.cardgame.example/api/clientdata/";

    /// <summary>
    /// This returns false, so every dev branch below is skipped and the non-dev hosts and keys are
    /// returned.
    /// </summary>
    public static bool IsDevBuild()
    {
        return false;
    }

    public static string API_URL
    {
        get
        {
            // The SERVER_URL check comes before the dev check in each getter, so the override
            // always wins.
            if (HasServerUrl) return ServerUrl + "api/private/";
            if (IsDevBuild())
            {
                return "https://dev.game.example/api/private/";
            }

            return "https://www.game.example/api/private/";
        }
    }
    public static string WEBSITE_URL
    {
        get
        {
            if (HasServerUrl) return ServerUrl;
            if (IsDevBuild())
            {
                return "https://dev.game.example/";
            }

            return "https://www.game.example/";
        }
    }

    public static string CLASSIC_API_URL
    {
        get
        {
            if (HasServerUrl) return ServerUrl + "api/";
            if (IsDevBuild())
            {
                return "https://dev.game.example/api/";
            }

            return "https://www.game.example/api/";
        }
    }


    public static string SOCKET_HOST
    {
        get
        {
            // The socket uses ws on the same host, one port above the server. For example, port
            // 8765 gives host:8766. If the URL has no explicit port, System.Uri reports the scheme
            // default (80 for http), giving 81.
            if (HasServerUrl) return "ws://" + new System.Uri(ServerUrl).Host + ":" + (new System.Uri(ServerUrl).Port + 1);
            if (IsDevBuild())
            {
                return "wss://dev.game.example:" + SOCKET_PORT;
            }

            return "wss://node.game.example";
        }
    }


    public static string CONSUMER_KEY
    {
        get
        {
            if (IsDevBuild())
            {
                return "YOUR_DEV_CONSUMER_KEY";
            }

            return "YOUR_CONSUMER_KEY";
        }
    }

    public static string CONSUMER_SECRET
    {
        get
        {
            if (IsDevBuild())
            {
                return "YOUR_DEV_CONSUMER_SECRET";
            }

            return "YOUR_CONSUMER_SECRET";
        }
    }

    public const string HELP_SUFFIX_URL = "help/";
    public const string SHOP_SUFFIX_URL = "shop/";
    public const string EVENTS_SUFFIX_URL = "events/";
    public const string STATUS_SUFFIX_URL = "clientdata/";
    public const string GAME_ONLINE_SUFFIX_URL = "game/online/";
    /// <summary>
    /// This suffix ends in a query key, so the clan id is appended directly after it.
    /// </summary>
    public const string CHARACTERS_CLAN_SUFFIX_URL = "game/characters/clan.php?id_clan=";
    public const string CHARACTERS_SUFFIX_URL = "game/characters/";
    public const string COMMUNITY_FORUM_SUFFIX_URL = "community/forum/";

    public const string SHOP_COMICS_SUFFIX_URL = "shop/#tab-comics";
    public const string SHOP_CREDITS_SUFFIX_URL = "shop/";
    public const string PROFILE_SUFFIX = "player/";

    public const string REQUEST_POST = "POST";

    public const int TIMEOUT_SECONDS = 20;

    /// <summary>
    /// The explicit values keep each member's number fixed if the members are reordered.
    /// </summary>
    public enum EXTERNAL_ACCOUNT
    {
        FACEBOOK = 1,
        APPLE = 2,
        GOOGLE = 3,
        STEAM = 4,
    }
}
