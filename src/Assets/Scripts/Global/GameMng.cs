// Holds the game's parameters received from the server (`general.config`).
using UnityEngine;

public class GameMng : MonoBehaviour
{
    public static GameMng Instance;

    private ClientParams clientParameters;

    public ClientParams ClientParameters
    {
        get { return clientParameters; }
    }

    public GameMng()
    {
        Instance = this;
    }

    public void SetParams(Data data)
    {
        clientParameters = new ClientParams(data);
    }
}
