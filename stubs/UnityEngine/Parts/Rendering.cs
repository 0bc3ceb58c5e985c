// Stand-in for Unity's rendering parts (host engine, not rebuilt): lights, renderers, materials and render settings keep state only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, Color> kv in source.colors) colors[kv.Key] = kv.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        /// <summary>A colour never set reads as (0, 0, 0, 0).</summary>
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color c) ? c : default(Color);

        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        public void Clear() { colors.Clear(); }

        internal void CopyTo(MaterialPropertyBlock dest)
        {
            dest.colors.Clear();
            foreach (KeyValuePair<string, Color> kv in colors) dest.colors[kv.Key] = kv.Value;
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material m_Material;
        // Not serialized: a clone shares the instance material until its own first `material` get (as in Unity).
        private bool materialInstanced;
        private MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        /// <summary>The first get makes a per-renderer copy of the shared material, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!materialInstanced)
                {
                    Material copy = m_Material != null ? new Material(m_Material) : new Material();
                    copy.name = (m_Material != null ? m_Material.name : "Default-Material") + " (Instance)";
                    m_Material = copy;
                    materialInstanced = true;
                }
                return m_Material;
            }
            set { m_Material = value; materialInstanced = true; }
        }

        /// <summary>Copies the block's values, as Unity does.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) propertyBlock.Clear();
            else properties.CopyTo(propertyBlock);
        }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        [SerializeField] private float m_Time = 5f;

        /// <summary>How long the trail lasts; 0 wipes it.</summary>
        public float time { get { return m_Time; } set { m_Time = value; } }
    }

    public class ShaderVariantCollection : Object
    {
        public void WarmUp() { }
    }

    public static class RenderSettings
    {
        private static Material skyboxMaterial;

        /// <summary>The scene's shared skybox material (a default one until the host sets another).</summary>
        public static Material skybox
        {
            get { return skyboxMaterial ?? (skyboxMaterial = new Material { name = "Default-Skybox" }); }
            set { skyboxMaterial = value; }
        }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
