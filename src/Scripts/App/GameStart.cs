using UnityEngine;

// The game's start, on the boot scene: the intro, then the connection to the server.
public class GameStart : MonoBehaviour
{
    void Start()
    {
        IntroView.Instance.ShowIntro(ServerMng.Instance.Connect);
    }
}
