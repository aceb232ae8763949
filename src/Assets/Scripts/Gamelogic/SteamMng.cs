/*
 * Empty component with no members or behaviour.
 */
using UnityEngine;

public class SteamMng : MonoBehaviour
{
}
