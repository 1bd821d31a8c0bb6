using System.Collections.Generic;
using UnityEngine;

namespace RenewKnife.Game.Workbench
{
    /// <summary>Materials of the workbench on URP's shaders: lit surfaces, a cache of shared
    /// ones by key, and the additive particle material of the sparks.</summary>
    internal static class BenchMaterials
    {
        private static readonly Dictionary<string, Material> cache = new Dictionary<string, Material>();

        /// <summary>A new lit material: tint times albedo, with smoothness and metallic.</summary>
        public static Material Lit(Color color, Texture2D albedo, float smoothness, float metallic = 0f)
        {
            var m = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            m.SetColor("_BaseColor", color);
            if (albedo != null) m.SetTexture("_BaseMap", albedo);
            m.SetFloat("_Smoothness", smoothness);
            m.SetFloat("_Metallic", metallic);
            return m;
        }

        /// <summary>One lit material per key. The first call's values make it; later calls with the
        /// same key get it as it is.</summary>
        public static Material Shared(string key, Color color, Texture2D albedo, float smoothness, float metallic = 0f)
        {
            Material m;
            // The m != null test rebuilds an entry whose material was destroyed.
            if (cache.TryGetValue(key, out m) && m != null) return m;
            m = Lit(color, albedo, smoothness, metallic);
            m.name = key;
            cache[key] = m;
            return m;
        }

        public static void SetNormalMap(Material material, Texture2D normalMap, float strength)
        {
            if (material == null || normalMap == null) return;
            material.SetTexture("_BumpMap", normalMap);
            material.SetFloat("_BumpScale", strength);
            material.EnableKeyword("_NORMALMAP");
        }

        /// <summary>Glow of the given colour, optionally shaped by a map.</summary>
        public static void SetEmission(Material material, Color color, Texture2D map = null)
        {
            if (material == null) return;
            material.SetColor("_EmissionColor", color);
            if (map != null) material.SetTexture("_EmissionMap", map);
            material.EnableKeyword("_EMISSION");
        }

        /// <summary>Unlit additive particles. Null when the particle shader is not there, and the
        /// caller then builds no particle system.</summary>
        public static Material AdditiveParticle(Texture2D texture, Color color)
        {
            var shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (shader == null) return null;
            var m = new Material(shader);
            m.SetTexture("_BaseMap", texture);
            m.SetColor("_BaseColor", color);
            // Transparent surface with additive blending (URP's _Blend 2).
            m.SetFloat("_Surface", 1f);
            m.SetFloat("_Blend", 2f);
            // Made in code, the material takes nothing from those two: blend factors, ZWrite, keyword and queue too.
            m.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.One);
            m.SetFloat("_ZWrite", 0f);
            m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            m.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
            return m;
        }
    }
}
