/*
 * At Start, asks CommonAssetsMng for a texture and a rainbow value, and writes them into the
 * particle renderer's material inside the callback.
 */
using UnityEngine;

public class PillzInVS : MonoBehaviour
{
    [SerializeField]
    protected ParticleSystemRenderer pillzParticlesRenderer;

    public void Start()
    {
        // Because this is the shared material, the change reaches every renderer that uses the
        // same material asset.
        Material pillzMat = pillzParticlesRenderer.sharedMaterial;
        CommonAssetsMng.Instance.GetPillzTexture((texture, rainbow) =>
        {
            pillzMat.SetTexture("_Texture", texture);
            pillzMat.SetFloat("_Rainbow", rainbow);
            pillzParticlesRenderer.sharedMaterial = pillzMat;
        });
    }
}
