// Stand-in for the SoftMask plug-in (SoftMasking.SoftMask): it holds its inversion flags; nothing is drawn.
using UnityEngine.EventSystems;

namespace SoftMasking
{
    public class SoftMask : UIBehaviour
    {
        public bool invertMask { get; set; }
        public bool invertOutsides { get; set; }
    }
}
