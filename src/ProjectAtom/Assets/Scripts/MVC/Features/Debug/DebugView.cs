/*
 * Shows a frames-per-second counter and memory use. Update counts frames and, once Time.time
 * passes updateTime (about every second), writes the count and the allocated and reserved memory
 * in MB (bytes divided by 1048576, that is 1024×1024), then restarts the count.
 */
using UnityEngine;
using UnityEngine.Profiling;
using TMPro;

public class DebugView : MonoBehaviour
{
    public static DebugView Instance;

    private int frames = 0;
    private float updateTime = 0.0f;
    [SerializeField] private TextMeshProUGUI fpsText = default;
    [SerializeField] private TextMeshProUGUI memoryText = default;

    public DebugView()
    {
        Instance = this;
    }

    protected void Update()
    {
        frames++;
        if ( Time.time > updateTime )
        {
            updateTime = Time.time + 1f;
            fpsText.text = frames + " fps";
            memoryText.text = "Memory : "
                + ( Profiler.GetTotalAllocatedMemoryLong() / 1048576L )
                + "/"
                + ( Profiler.GetTotalReservedMemoryLong() / 1048576L )
                + " mb";
            frames = 0;
        }
    }

}
