/*
 * Warms up the shader variant collection, then assigns each preloaded material to renderPlane for
 * one frame apiece so the camera draws it once. Afterwards it destroys its own whole GameObject.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class MaterialPreloader : MonoBehaviour
{
	public Material[] preloadedMaterials;
    public Renderer renderPlane;
    public ShaderVariantCollection shaderCollection;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(StartPreload());
    }
    
    IEnumerator StartPreload()
    {
        shaderCollection.WarmUp();
        
        foreach (Material m in preloadedMaterials)
        {
            renderPlane.material = m;
            yield return null;
        }

        DestroyImmediate(this.gameObject);
    }
}
