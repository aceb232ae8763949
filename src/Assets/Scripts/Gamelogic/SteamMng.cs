using UnityEngine;
using Steamworks;

public class SteamMng : MonoBehaviour
{
}
