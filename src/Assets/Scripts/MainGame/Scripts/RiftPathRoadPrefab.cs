/*
 * Draws the road between two path nodes. SetRarities takes the left and right paths, either of
 * which may be null. It sets a two-key colour gradient from their rarities, shows a blend overlay
 * on each prismatic side, shows a title or discoverer only when both ends agree, then applies
 * special textures. SwapBlends switches both overlays to alternate materials and reapplies the
 * textures. Textures are written to per-road copies of the overlay materials, held in
 * leftMatInstance and rightMatInstance; a copy is destroyed when it is replaced or when the road
 * is destroyed. OriginPos, DestinationPos and IsFake are stored for callers and not read here.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.UI.Extensions;

public class RiftPathRoadPrefab : MonoBehaviour
{
    [SerializeField] private Gradient2 gradient;

    [SerializeField] private GameObject leftWSPathBlend;
    [SerializeField] private Material leftWSPathSwappedMat;

    [SerializeField] private GameObject rightWSPathBlend;
    [SerializeField] private Material rightWSPathSwappedMat;

    [SerializeField] private TextMeshProUGUI roadTitleText;

    [SerializeField] private TextMeshProUGUI roadDiscoveredByText;

    [Header("Special textures")]
    [SerializeField] private Texture prismaticTexture;
    [SerializeField] private Texture goldenTexture;
    [SerializeField] private Texture sapphireTexture;
    [SerializeField] private Texture frostTexture;
    [SerializeField] private Texture wonderTexture;

    public GameObject LeftWSPathBlend { get { return leftWSPathBlend; } }
    public GameObject RightWSPathBlend { get { return rightWSPathBlend; } }

    private Vector3 originPos;
    public Vector3 OriginPos { get { return originPos; } set { originPos = value; } }

    private Vector3 destinationPos;
    public Vector3 DestinationPos { get { return destinationPos; } set { destinationPos = value; } }

    private bool isFake;
    public bool IsFake { get { return isFake; } set { isFake = value; } }

    private RiftPath leftPath;
    private RiftPath rightPath;

    public void SetRarities(RiftPath lP, RiftPath rP)
    {
        leftPath = lP;
        rightPath = rP;

        // A missing path counts as the rarity enum's zero value when colours are picked.
        RiftConfig.PATH_RARITIES leftRarity = leftPath == null ? 0 : (RiftConfig.PATH_RARITIES)leftPath.Rarity;
        RiftConfig.PATH_RARITIES rightRarity = rightPath == null ? 0 : (RiftConfig.PATH_RARITIES)rightPath.Rarity;

        GradientColorKey[] colors = new GradientColorKey[2];
        GradientAlphaKey[] alphas = new GradientAlphaKey[2];

        // Each end is white if that end is prismatic. Otherwise its colour comes from GetPathColor
        // with the opposite end's rarity first and its own second, which reverses the argument
        // order used for the other key. For example, with a rare left and a common right, the left
        // key uses (COMMON, RARE) and the right key uses (RARE, COMMON).
        colors[0] = new GradientColorKey()
        {
            color = leftPath != null && leftPath.IsPrismatic == true ? Color.white : RiftConfig.GetPathColor(rightRarity, leftRarity),
            time = 0f
        };

        colors[1] = new GradientColorKey()
        {
            color = rightPath != null && rightPath.IsPrismatic == true ? Color.white : RiftConfig.GetPathColor(leftRarity, rightRarity),
            time = 1f
        };

        // Both alpha keys are 1, so the road is fully opaque along its length.
        alphas[0] = new GradientAlphaKey()
        {
            alpha = 1f,
            time = 0f
        };

        alphas[1] = new GradientAlphaKey()
        {
            alpha = 1f,
            time = 1f
        };

        // SetKeys replaces any earlier keys, so calling SetRarities again fully recolours the
        // road.
        gradient.EffectGradient.SetKeys(colors, alphas);

        leftWSPathBlend.SetActive(leftPath != null && leftPath.IsPrismatic);
        rightWSPathBlend.SetActive(rightPath != null && rightPath.IsPrismatic);

        // The title appears only when both paths exist and both titles are non-empty and equal
        // under ordinal, case-sensitive comparison.
        if(leftPath != null && rightPath != null)
        {
            roadTitleText.gameObject.SetActive(true);
            if (string.IsNullOrEmpty(leftPath.Title) == false && string.IsNullOrEmpty(rightPath.Title) == false)
            {
                if(leftPath.Title.Equals(rightPath.Title) == true)
                {
                    roadTitleText.text = leftPath.Title;
                }
                else
                {
                    roadTitleText.gameObject.SetActive(false);
                }
            }
            else
            {
                roadTitleText.gameObject.SetActive(false);
            }

            // The discoverer line needs both titles to be non-empty and both DiscoveredBy values
            // to be non-empty and equal. It does not require the titles themselves to match.
            if (string.IsNullOrEmpty(leftPath.Title) == false && string.IsNullOrEmpty(rightPath.Title) == false
                && string.IsNullOrEmpty(leftPath.DiscoveredBy) == false && string.IsNullOrEmpty(rightPath.DiscoveredBy) == false
                && leftPath.DiscoveredBy.Equals(rightPath.DiscoveredBy) == true)
            {
                roadDiscoveredByText.gameObject.SetActive(true);
                roadDiscoveredByText.text = T._("Discovered by") + " " + TextUtils.GenerateLinksWithTag(leftPath.DiscoveredBy);
            }
            else
            {
                roadDiscoveredByText.gameObject.SetActive(false);
            }
        }
        else
        {
            roadTitleText.gameObject.SetActive(false);
            roadDiscoveredByText.gameObject.SetActive(false);
        }

        SetSpecialTextures();
    }

    /// <summary>
    /// After the swap, each image's material is no longer the stored copy, so SetSpecialTextures
    /// makes fresh copies of the swapped materials and destroys the old copies.
    /// </summary>
    public void SwapBlends()
    {
        leftWSPathBlend.GetComponent<Image>().material = leftWSPathSwappedMat;
        rightWSPathBlend.GetComponent<Image>().material = rightWSPathSwappedMat;
        SetSpecialTextures();
    }

    public void SetSpecialTextures()
    {
        // A side that is missing, non-prismatic, prismatic COMMON, or of an unlisted rarity keeps
        // prismaticTexture. RARE and LEGENDARY both map to frostTexture.
        Texture leftSpecialTexture = prismaticTexture;
        if(leftPath != null && leftPath.IsPrismatic == true)
        {
            if(leftPath.Rarity == (int)RiftConfig.PATH_RARITIES.UNCOMMON)
            {
                leftSpecialTexture = sapphireTexture;
            }
            else if (leftPath.Rarity == (int)RiftConfig.PATH_RARITIES.RARE)
            {
                leftSpecialTexture = frostTexture;
            }
            else if (leftPath.Rarity == (int)RiftConfig.PATH_RARITIES.LEGENDARY)
            {
                leftSpecialTexture = frostTexture;
            }
            else if (leftPath.Rarity == (int)RiftConfig.PATH_RARITIES.COLLECTOR)
            {
                leftSpecialTexture = wonderTexture;
            }
        }

        Texture rightSpecialTexture = prismaticTexture;
        if (rightPath != null && rightPath.IsPrismatic == true)
        {
            if (rightPath.Rarity == (int)RiftConfig.PATH_RARITIES.UNCOMMON)
            {
                rightSpecialTexture = sapphireTexture;
            }
            else if (rightPath.Rarity == (int)RiftConfig.PATH_RARITIES.RARE)
            {
                rightSpecialTexture = frostTexture;
            }
            else if (rightPath.Rarity == (int)RiftConfig.PATH_RARITIES.LEGENDARY)
            {
                rightSpecialTexture = frostTexture;
            }
            else if (rightPath.Rarity == (int)RiftConfig.PATH_RARITIES.COLLECTOR)
            {
                rightSpecialTexture = wonderTexture;
            }
        }

        SetBlendTexture(leftWSPathBlend.GetComponent<Image>(), ref leftMatInstance, leftSpecialTexture);
        SetBlendTexture(rightWSPathBlend.GetComponent<Image>(), ref rightMatInstance, rightSpecialTexture);
    }

    /// <summary>
    /// Per-road material copies, so that setting a texture does not change the shared material
    /// asset used by other roads.
    /// </summary>
    private Material leftMatInstance;
    private Material rightMatInstance;

    /// <summary>
    /// A copy is made only when the image no longer holds the current one, compared by reference.
    /// The first call copies the assigned material, later calls reuse that copy, and a replaced
    /// copy is destroyed before the new one is made. The texture is then written to the shader
    /// property named "_Texture".
    /// </summary>
    private void SetBlendTexture(Image image, ref Material instance, Texture texture)
    {
        if (image.material != instance)
        {
            if (instance != null) Destroy(instance);
            instance = new Material(image.material);
            image.material = instance;
        }
        instance.SetTexture("_Texture", texture);
    }

    /// <summary>
    /// Materials created with new Material are not freed along with the GameObject, so both copies
    /// are destroyed explicitly here.
    /// </summary>
    private void OnDestroy()
    {
        if (leftMatInstance != null) Destroy(leftMatInstance);
        if (rightMatInstance != null) Destroy(rightMatInstance);
    }
}
