/*
 * Represents one stage node on the rift path map. SetPath fills in the environment name,
 * stage-type and weather icons, and a difficulty marker, and colours the dot by rarity, or gives
 * it a replacement material when prismatic. A null path marks the node fake and leaves every
 * widget as it was. ParentPath, Position and FakeStageNumber are stored for callers and not read
 * here. Assigning a non-null OnStageClicked starts a looping pulse on the dot, and OnClick passes
 * the node's path to that callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RiftPathPrefab : MonoBehaviour
{
    /// <summary>
    /// Only stored through Position; nothing in this class reads it.
    /// </summary>
    public enum PATH_POSITION { TOP, TOP_MIDDLE, MIDDLE, BOTTOM_MIDDLE, BOTTOM }

    [SerializeField] private Image youAreHereImg;

    [SerializeField] private Image dotImg;

    [SerializeField] private TextMeshProUGUI environmentName;

    /// <summary>
    /// Index 0 is the default marker; other entries are picked directly by difficulty intensity, so
    /// the array needs an entry for each intensity a stage can report.
    /// </summary>
    [SerializeField] private GameObject[] difficulties;

    [SerializeField] private Image stageTypeImg;
    [SerializeField] private Image weatherImg;
    /// <summary>
    /// Refresh reads indices 0 to 2 of stageTypeSprites and 0 to 10 of weatherSprites, so both
    /// arrays must be at least that long.
    /// </summary>
    [SerializeField] private Sprite[] stageTypeSprites;
    [SerializeField] private Sprite[] weatherSprites;
    [SerializeField] private Sprite unknownSprite;

    [SerializeField] private GameObject oldRoadGroup;

    [SerializeField] private Material prismaticReplaceMat;
    [SerializeField] private Material goldenReplaceMat;
    [SerializeField] private Material sapphireReplaceMat;
    [SerializeField] private Material frostReplaceMat;
    [SerializeField] private Material wonderReplaceMat;

    [SerializeField] private GameObject rewardImg;

    protected System.Action<RiftPath> onStageClicked;

    public System.Action<RiftPath> OnStageClicked
    {
        get { return onStageClicked; }
        // Only a non-null value touches the dot: it is shrunk to 0.75 and then ping-pongs to full
        // size every 0.5 s with an ease-out-back curve, with no end. Assigning null leaves any
        // pulse that is already running.
        set {
            onStageClicked = value;

            if(onStageClicked != null)
            {
                dotImg.transform.localScale = Vector3.one * 0.75f;
                LeanTween.scale(dotImg.gameObject, Vector3.one, 0.5f)
                    .setEase(LeanTweenType.easeOutBack)
                    .setLoopPingPong();
            }
        }
    }

    private RiftPath path;
    public RiftPath Path { get { return path; } }

    private RiftPathPrefab parentPath;
    public RiftPathPrefab ParentPath { get { return parentPath; } set { parentPath = value; } }

    private PATH_POSITION position;
    public PATH_POSITION Position { get { return position; } set { position = value; } }

    private bool isFake;
    public bool IsFake { get { return isFake; } }

    private int fakeStageNumber;
    public int FakeStageNumber { get { return fakeStageNumber; } set { fakeStageNumber = value; } }

    /// <summary>
    /// origin marks the player's current node. It shows the "you are here" image and, past the
    /// first stage, the old road group; for example, origin on stage 1 hides the group, while stage
    /// 3 shows it.
    /// </summary>
    public void SetPath(RiftPath p, bool origin = false)
    {
        // For a fake node, path keeps whatever it held before, so Path may be null or an earlier
        // path.
        isFake = p == null;
        if(isFake == false)
        {
            path = p;
            youAreHereImg.gameObject.SetActive(origin);
            Refresh();
            oldRoadGroup.SetActive(origin == true && path.Stage.StageNumber > 1);
            rewardImg.SetActive(p.IsReward);
        }
    }

    private void Refresh()
    {
        environmentName.text = RiftEnvironmentsMng.Instance.GetEnvironment(path.Stage).EnvironmentDisplayName;

        // VARIABLE shares NORMAL's sprite 0. FIRECAMP, LEADER, SHIELD_FACTORY and TRAINING share
        // sprite 2. Any other type gets unknownSprite.
        switch (path.Stage.GetStageType())
        {
            case RiftConfig.STAGE.NORMAL: stageTypeImg.sprite = stageTypeSprites[0]; break;
            case RiftConfig.STAGE.VARIABLE: stageTypeImg.sprite = stageTypeSprites[0]; break;
            case RiftConfig.STAGE.MIRROR: stageTypeImg.sprite = stageTypeSprites[1]; break;
            case RiftConfig.STAGE.FIRECAMP: stageTypeImg.sprite = stageTypeSprites[2]; break;
            case RiftConfig.STAGE.LEADER: stageTypeImg.sprite = stageTypeSprites[2]; break;
            case RiftConfig.STAGE.SHIELD_FACTORY: stageTypeImg.sprite = stageTypeSprites[2]; break;
            case RiftConfig.STAGE.TRAINING: stageTypeImg.sprite = stageTypeSprites[2]; break;
            default: stageTypeImg.sprite = unknownSprite; break;
        }

        // HIDDEN weather shows unknownSprite, and any weather not listed falls back to sprite 0.
        switch (path.Stage.GetWeather())
        {
            case RiftConfig.WEATHER.WIND: weatherImg.sprite = weatherSprites[1]; break;
            case RiftConfig.WEATHER.FOG: weatherImg.sprite = weatherSprites[2]; break;
            case RiftConfig.WEATHER.BLIZZARD: weatherImg.sprite = weatherSprites[3]; break;
            case RiftConfig.WEATHER.RAIN: weatherImg.sprite = weatherSprites[4]; break;
            case RiftConfig.WEATHER.STORM: weatherImg.sprite = weatherSprites[5]; break;
            case RiftConfig.WEATHER.SANDSTORM: weatherImg.sprite = weatherSprites[6]; break;
            case RiftConfig.WEATHER.MAGNETIC_STORM: weatherImg.sprite = weatherSprites[7]; break;
            case RiftConfig.WEATHER.ASH_CLOUDS: weatherImg.sprite = weatherSprites[8]; break;
            case RiftConfig.WEATHER.AURORA_BOREALIS: weatherImg.sprite = weatherSprites[9]; break;
            case RiftConfig.WEATHER.RADIOACTIVITY: weatherImg.sprite = weatherSprites[10]; break;
            case RiftConfig.WEATHER.HIDDEN: weatherImg.sprite = unknownSprite; break;
            default: weatherImg.sprite = weatherSprites[0]; break;
        }

        // These three types hide the whole difficulty row, found as the parent of the first
        // marker. TRAINING is not in this list, so it still shows a marker.
        if (path.Stage.GetStageType() == RiftConfig.STAGE.FIRECAMP
            || path.Stage.GetStageType() == RiftConfig.STAGE.LEADER
            || path.Stage.GetStageType() == RiftConfig.STAGE.SHIELD_FACTORY)
        {
            difficulties[0].transform.parent.gameObject.SetActive(false);
        }
        else
        {
            // NORMAL stages always show marker 0, whatever their intensity, and so does an
            // intensity of -1. A MIRROR stage with intensity 2, for example, activates
            // difficulties[2]. Refresh never deactivates a marker.
            if (path.Stage.GetDifficultyIntensity() == -1 || path.Stage.GetStageType() == RiftConfig.STAGE.NORMAL)
            {
                difficulties[0].SetActive(true);
            }
            else
            {
                difficulties[path.Stage.GetDifficultyIntensity()].SetActive(true);
            }
        }

        // A non-prismatic dot takes its colour from GetPathColor, with its own rarity passed as
        // both arguments.
        dotImg.color = path.IsPrismatic == true ?
            Color.white :
            RiftConfig.GetPathColor((RiftConfig.PATH_RARITIES)path.Rarity, (RiftConfig.PATH_RARITIES)path.Rarity);

        if (path.IsPrismatic == true)
        {
            // Each rarity maps to its own replacement material. A rarity not listed leaves the
            // dot's current material in place.
            switch ((RiftConfig.PATH_RARITIES)path.Rarity)
            {
                case RiftConfig.PATH_RARITIES.COMMON: dotImg.material = prismaticReplaceMat; break;
                case RiftConfig.PATH_RARITIES.UNCOMMON: dotImg.material = goldenReplaceMat; break;
                case RiftConfig.PATH_RARITIES.RARE: dotImg.material = sapphireReplaceMat; break;
                case RiftConfig.PATH_RARITIES.LEGENDARY: dotImg.material = frostReplaceMat; break;
                case RiftConfig.PATH_RARITIES.COLLECTOR: dotImg.material = wonderReplaceMat; break;
            }
        }
        else
        {
            dotImg.material = null;
        }
    }

    /// <summary>
    /// Does nothing until OnStageClicked has been set. For a fake node, it passes whatever path
    /// holds.
    /// </summary>
    public void OnClick()
    {
        if(onStageClicked != null)
            onStageClicked(path);
    }
}
