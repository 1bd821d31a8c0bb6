using UnityEngine;

namespace RenewKnife.Core
{
    /// <summary>
    /// How each cleaning tool works: water and brush take mud, the abrasives (sand, steel wool,
    /// sandpaper) take rust and polish out its traces but scratch across the blade and on handles
    /// that are not metal. On the handle a rag takes dried dirt and spirit takes grease.
    /// Rates are per second at full pressure.
    /// </summary>
    public static class CleaningModel
    {
        /// <summary>0..100: the blade's mud, rust, blood, rust traces and cross scratches, with a fifth for the handle.</summary>
        public static float CleanlinessScore(KnifeState k)
        {
            if (k == null) return 0f;
            // Rust counts as fully present from about 0.87 remaining.
            float blade = 100f * (1f - Mathf.Clamp01(k.MudRemaining)) * (1f - Mathf.Clamp01(k.RustRemaining * 1.15f))
                          * (1f - 0.7f * Mathf.Clamp01(k.BloodStain)) * (1f - 0.6f * Mathf.Clamp01(k.RustTraces))
                          - 35f * Mathf.Clamp01(k.CrossScratches);
            float handle = 100f * (1f - Mathf.Clamp01(k.HandleGrimeRemaining)) - 20f * Mathf.Clamp01(k.HandleScratches);
            return Mathf.Clamp(0.8f * Mathf.Max(0f, blade) + 0.2f * Mathf.Max(0f, handle), 0f, 100f);
        }

        /// <summary>Coverage of <see cref="DamageKind.Mud"/> or <see cref="DamageKind.SurfaceRust"/> removed per second.</summary>
        public static float RemovalRate(CleaningTool tool, DamageKind kind, float pressure)
        {
            // The abrasives take mud too, but far slower than rust, so water and brush stay the mud tool.
            float mud = 0f, rust = 0f;
            switch (tool)
            {
                case CleaningTool.WaterBrush: mud = 0.5f; break;
                case CleaningTool.Rag: mud = 0.25f; break;
                case CleaningTool.Spirit: mud = 0.15f; break;
                case CleaningTool.Sand: mud = 0.1f; rust = 0.18f; break;
                case CleaningTool.SteelWool: mud = 0.08f; rust = 0.3f; break;
                case CleaningTool.Sandpaper: mud = 0.06f; rust = 0.4f; break;
            }
            if (kind == DamageKind.Mud) return mud * Press(pressure);
            if (kind == DamageKind.SurfaceRust) return rust * Press(pressure);
            return 0f;
        }

        /// <summary>Rust traces polished away per second; only the abrasives polish.</summary>
        public static float PolishRate(CleaningTool tool)
        {
            switch (tool)
            {
                case CleaningTool.Sand: return 0.05f;
                case CleaningTool.SteelWool: return 0.08f;
                case CleaningTool.Sandpaper: return 0.1f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Cross scratches per second from an abrasive; <paramref name="along01"/> is 1 for a stroke
        /// along the blade and 0 across it. From 0.7 along, nothing scratches.
        /// </summary>
        public static float CrossScratchRate(CleaningTool tool, float along01)
        {
            float across = Mathf.Clamp01((0.7f - along01) / 0.7f);
            switch (tool)
            {
                case CleaningTool.Sand: return 0.03f * across;
                case CleaningTool.SteelWool: return 0.02f * across;
                case CleaningTool.Sandpaper: return 0.06f * across;
                default: return 0f;
            }
        }

        /// <summary>Handle grime removed per second: a rag is best on dried dirt, grease needs spirit.</summary>
        public static float HandleRemovalRate(CleaningTool tool, KnifeState knife, float pressure)
        {
            float rate;
            if (knife != null && knife.HandleGrime == HandleGrimeKind.Grease)
                rate = tool == CleaningTool.Spirit ? 0.35f : tool == CleaningTool.Rag ? 0.05f : 0f;
            else
                rate = tool == CleaningTool.Rag ? 0.35f : tool == CleaningTool.Spirit ? 0.3f
                     : tool == CleaningTool.WaterBrush ? 0.25f : 0.2f;
            return rate * Press(pressure);
        }

        /// <summary>Handle scratches per second: the abrasives scratch every handle but a metal one.</summary>
        public static float HandleScratchRate(CleaningTool tool, HandleMaterial material)
        {
            if (material == HandleMaterial.Metal) return 0f;
            switch (tool)
            {
                case CleaningTool.Sand: return 0.04f;
                case CleaningTool.SteelWool: return 0.03f;
                case CleaningTool.Sandpaper: return 0.05f;
                default: return 0f;
            }
        }

        /// <summary>A light touch works at 40 %, full pressure at 100 %.</summary>
        static float Press(float pressure) => 0.4f + 0.6f * Mathf.Clamp01(pressure);
    }
}
