// Stand-in for the OneDevApp CustomTabPlugin (Android Chrome custom tabs): the component SecureWebMng
// holds a reference to; no member of it is called.
using UnityEngine;

namespace OneDevApp.CustomTabPlugin
{
    public class ChromeCustomTab : MonoBehaviour { }
}
