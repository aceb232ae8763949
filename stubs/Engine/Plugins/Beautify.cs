// Stand-in for the Beautify post-processing component (Kronnect, namespace BeautifyEffect). Its enums
// (BEAUTIFY_QUALITY...) live in src/, which the engine cannot see, so `quality` holds any enum value.
using UnityEngine;

namespace BeautifyEffect
{
    public class Beautify : MonoBehaviour
    {
        public System.Enum quality { get; set; }
    }
}
