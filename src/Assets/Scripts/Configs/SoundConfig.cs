/*
 * A MonoBehaviour holding a single constant, the highest round sound index, 8.
 */
using UnityEngine;

public class SoundConfig : MonoBehaviour
{
    public const int MAX_ROUND_SOUNDS_INDEX = 8;
}
