// Stand-in for the Playdead temporal anti-aliasing components (TemporalReprojection, VelocityBuffer,
// FrustumJitter): camera components that only hold whether they are enabled.
using UnityEngine;

public class TemporalReprojection : MonoBehaviour { }
public class VelocityBuffer : MonoBehaviour { }
public class FrustumJitter : MonoBehaviour { }
