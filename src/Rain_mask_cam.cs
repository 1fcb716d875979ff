/*
 * Runs in edit mode and play mode. Awake enables the attached camera and, if its target texture's
 * format is unsupported, switches it to the first supported format in a fixed list; each rendered
 * image is then passed through the material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Rain_mask_cam : MonoBehaviour
{
    public Material material;
    private static RenderTextureFormat[] formats = { RenderTextureFormat.R8, RenderTextureFormat.RHalf,
            RenderTextureFormat.RInt, RenderTextureFormat.RFloat, RenderTextureFormat.ARGB32, RenderTextureFormat.ARGB4444, RenderTextureFormat.RGB565 };
    RenderTexture texture;
    Camera cam;
    void Awake()
    {
        RenderTexture.active = null;
        cam = gameObject.GetComponent<Camera>();
        if (cam != null)
        {
            cam.enabled = true;
            texture = cam.targetTexture;
        }
        // When the target format is unsupported, the first supported fallback in the list is taken.
        if (texture != null && !SystemInfo.SupportsRenderTextureFormat(texture.format))
        {
            for (var i = 0; i < formats.Length; i++)
            {
                if (SystemInfo.SupportsRenderTextureFormat(formats[i]))
                {
                    texture.format = formats[i];
                    break;
                }
                else
                {
                    // An error is logged for every unsupported format tried; if none is supported
                    // the texture keeps its format.
                    Debug.LogError("Doesn't support " + formats[i]);
                }
            }
        }
    }
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // With no material, or no source or destination, nothing is blitted.
        if (source != null && destination != null && material != null)
            Graphics.Blit(source, destination, material);
    }
}
