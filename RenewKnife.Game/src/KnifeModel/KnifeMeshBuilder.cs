/*
 * Builds Unity meshes for a knife from a KnifeDefinition. SpecFor turns the definition's Id into a
 * Spec holding blade shape, sizes, handle style and extra parts, and Build then makes the blade
 * mesh and the handle meshes and stores them, together with pivot, profile and part data, in one
 * KnifeGeometry. The blade is a grid of stations along its length and rows from edge to spine:
 * Profile gives each station's heights and LeftZ/RightZ give the side offsets. The handle is
 * described by a HandleFrame, which maps a parameter t (front 0, butt 1) to an x position and a
 * superellipse section, and every tube, shell and rivet helper samples it. Geometry is gathered in
 * MeshData accumulators before becoming Mesh objects, and BuildHandle needs the static partData
 * list to stay in step with its parts list while it runs.
 */
using System;
using System.Collections.Generic;
using RenewKnife.Core;
using UnityEngine;
using UnityEngine.Rendering;

namespace RenewKnife.Game.KnifeModel
{
    /// <summary>Строит процедурные сетки ножа. Лезвие задаётся профилем своей формы (кромка и обух
    /// по длине) и толщиной, растущей от кромки к обуху. Рукоять бывает цельной или складной,
    /// её сечение — суперэллипс, меняющийся по длине. Заклёпки, упор, кольцо-замок, кнопка и щётка
    /// выдаются отдельными деталями. Размеры берутся из определения ножа.</summary>
    public static class KnifeMeshBuilder
    {
        /// <summary>Полутолщина лезвия на кромке.</summary>
        private const float EdgeHalf = 0.00008f;
        /// <summary>Число сегментов по окружности сечения.</summary>
        private const int Ring = 24;
        /// <summary>Число сегментов дуги боковой накладки.</summary>
        private const int Arc = 10;
        /// <summary>Высота пружины на спинке складной рукояти.</summary>
        private const float SpringHeight = 0.0025f;
        /// <summary>Латунь.</summary>
        private static readonly Color BrassColor = new Color(0.80f, 0.63f, 0.30f);
        /// <summary>Сталь.</summary>
        private static readonly Color Steel = new Color(0.72f, 0.73f, 0.75f);
        /// <summary>Щетина.</summary>
        private static readonly Color BristleColor = new Color(0.52f, 0.40f, 0.27f);

        /// <summary>Заготовка описания: форма и высота лезвия, полутолщина обуха, стиль и размеры
        /// рукояти, показатель сечения, цвет рукояти и положения заклёпок.</summary>
        private static Spec S(BladeShape shape, float h, float spineHalf, HandleStyle style,
            float hl, float hh, float hw, float n, Color c, params float[] rivetT)
            => new Spec
            {
                Shape = shape, Height = h, SpineHalf = spineHalf,
                Handle = style, HandleLength = hl, HandleHeight = hh, HandleWidth = hw,
                Exponent = n, Color = c, RivetT = rivetT ?? Array.Empty<float>(),
            };

        /// <summary>Описание формы для ножа по его идентификатору; число заклёпок и высота
        /// складной рукояти подгоняются под определение.</summary>
        private static Spec SpecFor(KnifeDefinition def)
        {
            Spec s;
            // Any Id not listed here, null included, reaches the default branch and gets the
            // paring shape. In each S call the trailing numbers are rivet positions given as
            // handle parameters t, and fields assigned after the call override the defaults
            // declared in Spec.
            switch (def.Id)
            {
                // клиповое лезвие, рукоять-рыбка
                case "rybicka": s = S(BladeShape.ClipPoint, 0.016f, 0.0006f, HandleStyle.Fish,
                    0.090f, 0.021f, 0.0055f, 3f, new Color(0.62f, 0.12f, 0.10f), 0.42f, 0.80f); break;
                // изогнутое лезвие, расширяющаяся рукоять со щёткой
                case "mushroom": s = S(BladeShape.Hooked, 0.016f, 0.0008f, HandleStyle.Widening,
                    0.095f, 0.021f, 0.0085f, 2.2f, new Color(0.74f, 0.57f, 0.37f), 0.60f);
                    // Setting Brush makes BuildFolderHandle add a metal collar and a separate
                    // bristle part at the butt. FrontBolsterT is a handle fraction, so 0.10 covers
                    // the front tenth of the handle.
                    s.FrontBolsterT = 0.10f; s.Brush = true; break;
                // поварской нож с больстером
                case "chef20": s = S(BladeShape.Chef, 0.045f, 0.00125f, HandleStyle.Chef,
                    0.125f, 0.026f, 0.020f, 3f, new Color(0.30f, 0.18f, 0.10f), 0.2f, 0.5f, 0.8f);
                    // BolsterLength is used only by non-folding knives, in BuildBlade and
                    // HandleFrame, and it moves the handle's front end back by that many metres.
                    s.RivetRadius = 0.0026f; s.BolsterLength = 0.012f; break;
                // хлебный нож с зубцами
                case "bread": s = S(BladeShape.Bread, 0.028f, 0.0010f, HandleStyle.Plain,
                    0.120f, 0.024f, 0.018f, 2.8f, new Color(0.66f, 0.48f, 0.30f), 0.2f, 0.5f, 0.8f);
                    s.RivetRadius = 0.0024f; break;
                // складной нож с кольцом-замком
                case "twistlock": s = S(BladeShape.TwistLock, 0.018f, 0.0009f, HandleStyle.Pear,
                    0.110f, 0.022f, 0.0095f, 2f, new Color(0.82f, 0.65f, 0.45f));
                    // Twistlock lists no rivet positions, so the rivet positions are generated
                    // below from the definition's RivetCount. MetalSpring = false moves the back
                    // strip from the metal submesh 1 into the handle-material submesh 0.
                    s.FrontBolsterT = 0.13f; s.MetalSpring = false; s.LockRing = true; break;
                // прививочный нож
                case "grafting": s = S(BladeShape.Grafting, 0.016f, 0.0009f, HandleStyle.Hook,
                    0.100f, 0.020f, 0.0075f, 3f, new Color(0.20f, 0.33f, 0.20f), 0.45f, 0.85f); break;
                // нож электрика с передним и задним больстером
                case "electrician": s = S(BladeShape.Sheepsfoot, 0.018f, 0.0011f, HandleStyle.Box,
                    0.100f, 0.022f, 0.0075f, 5f, new Color(0.85f, 0.50f, 0.12f), 0.45f, 0.85f);
                    // Front and rear bolsters are drawn only by BuildFolderHandle, as shells over
                    // the first 8% and the last 6% of the handle length.
                    s.FrontBolsterT = 0.08f; s.RearBolsterT = 0.06f; break;
                // мультитул со вкладышами и съёмной левой накладкой
                case "multitool": s = S(BladeShape.Spear, 0.014f, 0.00070f, HandleStyle.Multi,
                    0.091f, 0.019f, 0.0090f, 3f, new Color(0.80f, 0.10f, 0.10f));
                    // Liners adds metal plates inside the scales and widens the slot walls.
                    // LeftScaleIsPart turns the left scale into its own KnifePartGeometry instead
                    // of merging it into the body mesh.
                    s.Liners = true; s.LeftScaleIsPart = true; break;
                // охотничий нож с латунным упором
                case "hunting": s = S(BladeShape.DropPoint, 0.03f, 0.0019f, HandleStyle.Antler,
                    0.120f, 0.027f, 0.022f, 2f, new Color(0.80f, 0.74f, 0.62f));
                    // Metal doubles as a selector: the guard and a rivet-pivot get PartLook.Brass
                    // only when Metal equals BrassColor exactly.
                    s.GuardLength = 0.006f; s.Metal = BrassColor; break;
                // пуукко с латунным кольцом и навершием
                case "puukko": s = S(BladeShape.Puukko, 0.020f, 0.0016f, HandleStyle.Barrel,
                    0.110f, 0.026f, 0.021f, 2f, new Color(0.86f, 0.74f, 0.52f));
                    // FerruleT is a fraction of the handle, so the ring covers t 0…0.10.
                    // PommelLength is in metres behind the butt.
                    s.FerruleT = 0.10f; s.PommelLength = 0.006f; s.Metal = BrassColor; break;
                // обвалочный нож
                case "boning": s = S(BladeShape.Boning, 0.016f, 0.0011f, HandleStyle.Chef,
                    0.120f, 0.024f, 0.018f, 2.6f, new Color(0.38f, 0.24f, 0.15f), 0.2f, 0.5f, 0.8f);
                    s.RivetRadius = 0.0022f; s.BolsterLength = 0.006f; break;
                // тесак
                case "cleaver": s = S(BladeShape.Cleaver, 0.085f, 0.0022f, HandleStyle.Plain,
                    0.120f, 0.028f, 0.022f, 3f, new Color(0.42f, 0.28f, 0.17f), 0.2f, 0.5f, 0.8f);
                    s.RivetRadius = 0.0028f; s.BolsterLength = 0.008f; break;
                // филейный нож с кольцом
                case "fillet": s = S(BladeShape.Fillet, 0.017f, 0.0006f, HandleStyle.Slim,
                    0.120f, 0.023f, 0.017f, 2f, new Color(0.84f, 0.70f, 0.48f)); s.FerruleT = 0.08f; break;
                // кривак с латунными больстерами и заклёпкой на оси
                case "krivak": s = S(BladeShape.Krivak, 0.020f, 0.0012f, HandleStyle.Banana,
                    0.110f, 0.024f, 0.0085f, 2.5f, new Color(0.50f, 0.30f, 0.16f), 0.80f);
                    s.FrontBolsterT = 0.14f; s.RearBolsterT = 0.10f; s.MetalSpring = false;
                    // With PivotIsRivet the pivot counts as one of the definition's rivets. The
                    // position list below is therefore sized one shorter than RivetCount.
                    s.PivotIsRivet = true; s.Metal = BrassColor; s.RivetRadius = 0.0021f; break;
                // мачете
                case "machete": s = S(BladeShape.Machete, 0.045f, 0.0016f, HandleStyle.Machete,
                    0.130f, 0.030f, 0.022f, 3f, new Color(0.22f, 0.18f, 0.14f), 0.2f, 0.5f, 0.8f);
                    s.RivetRadius = 0.0026f; break;
                // армейский нож с упором и навершием
                case "military": s = S(BladeShape.ClipMilitary, 0.030f, 0.0024f, HandleStyle.Leather,
                    0.120f, 0.027f, 0.023f, 2f, new Color(0.45f, 0.28f, 0.16f));
                    s.GuardLength = 0.006f; s.PommelLength = 0.010f; break;
                // выкидной нож-стилет с кнопкой
                case "switchblade": s = S(BladeShape.Stiletto, 0.013f, 0.0009f, HandleStyle.Slim,
                    0.120f, 0.018f, 0.0065f, 3f, new Color(0.18f, 0.13f, 0.1f), 0.45f, 0.78f);
                    s.FrontBolsterT = 0.12f; s.RearBolsterT = 0.10f; s.ButtonT = 0.20f; break;
                // овощной нож
                default: s = S(BladeShape.Paring, 0.018f, 0.0007f, HandleStyle.Plain,
                    0.095f, 0.020f, 0.015f, 3f, new Color(0.10f, 0.09f, 0.08f), 0.25f, 0.70f);
                    s.RivetRadius = 0.0022f; break;
            }

            // A negative RivetCount is treated as zero.
            int count = Mathf.Max(0, def.RivetCount);
            // если ось сама является заклёпкой, она входит в число заклёпок определения
            int expected = s.PivotIsRivet ? count - 1 : count;
            // PivotIsRivet with a count of zero would give −1, so the value is floored at zero and
            // an empty position array follows.
            if (expected < 0)
            {
                expected = 0;
            }
            // Hand-set positions survive only when their count matches the definition. For
            // example, krivak's single 0.80 is kept when RivetCount is 2, and any other count
            // replaces it with evenly spaced positions.
            if (s.RivetT.Length != expected)
            {
                var built = new float[expected];
                for (int i = 0; i < expected; i++)
                {
                    // One rivet sits at t = 0.6, and several are spread from 0.25 to 0.80. With
                    // three rivets, i = 0, 1, 2 gives 0.25, 0.525 and 0.80.
                    built[i] = expected == 1 ? 0.6f : 0.25f + (0.55f * i / (expected - 1));
                }
                s.RivetT = built;
            }
            // у складного ножа рукоять должна быть выше лезвия, чтобы вместить его
            if (def.Folding)
            {
                // With Height 0.016 and HandleHeight 0.018, the handle grows to 0.020, which
                // leaves 2 mm of clearance beyond the blade height.
                s.HandleHeight = Mathf.Max(s.HandleHeight, s.Height + 0.004f);
            }
            return s;
        }

        // --- сборка сеток ---

        /// <summary>Сетка rows×cols из вершин, начиная с start; обход выбирается по ячейке
        /// (checkI, checkJ) так, чтобы нормаль смотрела в сторону desired.</summary>
        private static void AddGrid(MeshData md, int sub, int start, int rows, int cols,
            int checkI, int checkJ, Vector3 desired)
        {
            // Vertices are expected row-major: rows × cols points starting at start. With fewer
            // than two rows or columns there are no cells, and nothing is added.
            if (rows < 2 || cols < 2)
            {
                return;
            }
            // The probe cell is clamped into the grid. Its one normal decides the winding for
            // every cell, so the grid must be laid out consistently and the probe cell must not be
            // degenerate.
            int i = Mathf.Clamp(checkI, 0, rows - 2);
            int j = Mathf.Clamp(checkJ, 0, cols - 2);
            Vector3 a = md.V[start + i * cols + j];
            Vector3 b = md.V[start + i * cols + j + 1];
            Vector3 c = md.V[start + (i + 1) * cols + j];
            // flip is true when the probe cell's normal, cross(b − a, c − a), points away from
            // desired. Both triangles of every cell then swap their last two indices.
            bool flip = Vector3.Dot(Vector3.Cross(b - a, c - a), desired) < 0f;
            for (int r = 0; r < rows - 1; r++)
            {
                for (int q = 0; q < cols - 1; q++)
                {
                    // Each cell (r, q) becomes two triangles over its four corners: a2 and b2 on
                    // row r, c2 and d2 directly below on row r + 1.
                    int a2 = start + r * cols + q;
                    int b2 = a2 + 1;
                    int c2 = a2 + cols;
                    int d2 = c2 + 1;
                    if (!flip)
                    {
                        md.Tri(sub, a2, b2, c2);
                        md.Tri(sub, b2, d2, c2);
                    }
                    else
                    {
                        md.Tri(sub, a2, c2, b2);
                        md.Tri(sub, b2, c2, d2);
                    }
                }
            }
        }

        /// <summary>Веер из центра многоугольника; обход выбирается по направлению desired.</summary>
        private static void AddFan(MeshData md, int sub, List<Vector3> poly, List<Vector2> uv,
            Vector3 desired)
        {
            int n = poly.Count;
            // Polygons with fewer than three points are skipped.
            if (n < 3)
            {
                return;
            }
            // The averaged position and UV become a new centre vertex, so the fan suits convex or
            // star-shaped outlines seen from their centroid.
            Vector3 centroid = Vector3.zero;
            Vector2 cuv = Vector2.zero;
            for (int i = 0; i < n; i++)
            {
                centroid += poly[i];
                cuv += uv[i];
            }
            centroid /= n;
            cuv /= n;
            Vector3 fan = Vector3.zero;
            for (int i = 0; i < n; i++)
            {
                // Summing cross products over all edges gives the polygon's area vector.
                // Orientation is therefore judged over the whole outline rather than one possibly
                // degenerate corner.
                fan += Vector3.Cross(poly[i] - centroid, poly[(i + 1) % n] - centroid);
            }
            bool flip = Vector3.Dot(fan, desired) < 0f;
            int c = md.Add(centroid, cuv);
            // The outline is added again as fresh vertices, so a cap never shares vertices with
            // the surface it closes and RecalculateNormals gives it a hard edge.
            int first = md.V.Count;
            for (int i = 0; i < n; i++)
            {
                md.Add(poly[i], uv[i]);
            }
            for (int i = 0; i < n; i++)
            {
                int k = first + i, m = first + (i + 1) % n;
                if (!flip)
                {
                    md.Tri(sub, c, k, m);
                }
                else
                {
                    md.Tri(sub, c, m, k);
                }
            }
        }

        /// <summary>Четырёхугольник с одним UV, собранный веером.</summary>
        private static void AddQuad(MeshData md, int sub, Vector3 a, Vector3 b, Vector3 c, Vector3 d,
            Vector2 uv, Vector3 desired)
            => AddFan(md, sub, new List<Vector3> { a, b, c, d },
                new List<Vector2> { uv, uv, uv, uv }, desired);

        /// <summary>Прямоугольный параллелепипед.</summary>
        private static void AddBox(MeshData md, int sub, Vector3 min, Vector3 max, Vector2 uv)
        {
            // The eight corners are named by which of x, y, z take the max value. Each face goes
            // through AddQuad with its outward axis, so the box gets 6 separate faces with their
            // own vertices.
            var a000 = new Vector3(min.x, min.y, min.z);
            var a100 = new Vector3(max.x, min.y, min.z);
            var a010 = new Vector3(min.x, max.y, min.z);
            var a110 = new Vector3(max.x, max.y, min.z);
            var a001 = new Vector3(min.x, min.y, max.z);
            var a101 = new Vector3(max.x, min.y, max.z);
            var a011 = new Vector3(min.x, max.y, max.z);
            var a111 = new Vector3(max.x, max.y, max.z);
            // Each call passes the face's outward direction as desired, and AddFan orders that
            // face's triangles to match it.
            AddQuad(md, sub, a001, a101, a111, a011, uv, Vector3.forward);
            AddQuad(md, sub, a000, a100, a110, a010, uv, Vector3.back);
            AddQuad(md, sub, a010, a110, a111, a011, uv, Vector3.up);
            AddQuad(md, sub, a000, a100, a101, a001, uv, Vector3.down);
            AddQuad(md, sub, a100, a110, a111, a101, uv, Vector3.right);
            AddQuad(md, sub, a000, a010, a011, a001, uv, Vector3.left);
        }

        // --- профиль лезвия: u от пятки к кончику (0…1), edge и spine — высоты кромки и обуха ---

        private static float SignedPow(float x, float p) => Mathf.Sign(x) * Mathf.Pow(Mathf.Abs(x), p);

        /// <summary>Ноль до start, дальше степенной подъём до единицы при u = 1.</summary>
        private static float Ramp(float u, float start, float pow)
            => u <= start ? 0f : Mathf.Pow((u - start) / (1f - start), pow);

        /// <summary>
        /// Heights are in metres above the blade's y = 0 line, and u is the fraction of the full,
        /// unbroken blade length. Most shapes make edge and spine meet at u = 1; for ClipPoint at u
        /// = 1, edge = e0 and spine = height − (height − e0) = e0.
        /// </summary>
        private static void Profile(Spec s, float u, out float edge, out float spine)
        {
            float height = s.Height;
            switch (s.Shape)
            {
                case BladeShape.ClipPoint: // прямой обух, скос к острию
                {
                    float e0 = 0.55f * height;
                    edge = e0 * Mathf.Pow(u, 2.6f);
                    // Ramp(u, 0.55, 0.85) keeps the spine straight for the first 55% and then
                    // drops it to e0. Example: at u = 0.775 the fraction is (0.225 / 0.45)^0.85 ≈
                    // 0.55 of the drop.
                    spine = height - (height - e0) * Ramp(u, 0.55f, 0.85f);
                    break;
                }
                case BladeShape.Hooked: // изогнутое вниз остриё
                    // Both curves go below zero. At u = 1 the edge is −0.55·height and the spine
                    // is height − 1.55·height = −0.55·height, so the tip closes below the heel
                    // line.
                    edge = -0.55f * height * u * u;
                    spine = height - 1.55f * height * Mathf.Pow(u, 1.7f);
                    break;
                case BladeShape.Chef: // поднятый носок
                {
                    float e0 = 0.30f * height;
                    edge = e0 * (0.08f * u + 0.92f * Ramp(u, 0.40f, 2.3f));
                    spine = height - (height - e0) * (u < 0.5f
                        ? 0.04f * u / 0.5f
                        : 0.04f + 0.96f * Mathf.Pow((u - 0.5f) / 0.5f, 1.7f));
                    break;
                }
                case BladeShape.Bread: // прямое лезвие с зубцами и скруглённым носком
                {
                    float e0 = 0.45f * height;
                    float r = 0f;
                    // Only the last tenth is rounded. t runs 0…1 there, and 1 − sqrt(1 − t²)
                    // traces a quarter circle that pulls the spine down to e0 and lifts the edge
                    // up to it.
                    if (u > 0.9f)
                    {
                        float t = (u - 0.9f) / 0.1f;
                        r = 1f - Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));
                    }
                    spine = height - (height - e0) * r;
                    // |sin(20πu)| repeats every 0.05 of u, which gives 20 teeth of 1.4 mm height.
                    // The clamp keeps full height up to u = 0.90 and fades the teeth to zero by u
                    // = 0.95.
                    float zig = 0.0014f * Mathf.Abs(Mathf.Sin(10f * 2f * Mathf.PI * u))
                                * Mathf.Clamp01((0.95f - u) / 0.05f);
                    edge = e0 * r + zig;
                    break;
                }
                case BladeShape.TwistLock: // клиповое лезвие
                {
                    float e0 = 0.45f * height;
                    edge = e0 * Mathf.Pow(u, 2.2f);
                    spine = height - (height - e0) * Ramp(u, 0.45f, 1.4f);
                    break;
                }
                case BladeShape.Grafting: // прямой обух, опущенный кончик
                    edge = u < 0.82f ? 0f : -0.12f * height * Mathf.Pow((u - 0.82f) / 0.18f, 2f);
                    spine = height - 1.12f * height * Ramp(u, 0.5f, 2.6f);
                    break;
                case BladeShape.Sheepsfoot: // прямая кромка, скруглённый к носку обух
                {
                    edge = 0f;
                    // Beyond u = 0.68 the spine follows a quarter circle, sqrt(1 − t²) with t
                    // running 0…1 over the last 32%, and reaches the flat edge at zero height at
                    // the tip.
                    float t = (u - 0.68f) / 0.32f;
                    spine = u < 0.68f ? height : height * Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));
                    break;
                }
                case BladeShape.Spear: // копьевидное остриё
                {
                    float e0 = 0.5f * height;
                    edge = e0 * Ramp(u, 0.45f, 1.6f);
                    spine = height - (height - e0) * Ramp(u, 0.50f, 1.3f);
                    break;
                }
                case BladeShape.DropPoint: // опущенное остриё
                {
                    float e0 = 0.42f * height;
                    edge = e0 * Mathf.Pow(u, 3.2f);
                    spine = height - (height - e0) * Ramp(u, 0.55f, 1.5f);
                    break;
                }
                case BladeShape.Puukko: // подъём кромки к острию
                {
                    float e0 = 0.8f * height;
                    edge = e0 * Ramp(u, 0.5f, 2.4f);
                    spine = height - (height - e0) * Ramp(u, 0.85f, 1.4f);
                    break;
                }
                case BladeShape.Boning: // узкое лезвие
                {
                    float e0 = 0.6f * height;
                    edge = e0 * Mathf.Pow(u, 1.4f);
                    spine = height - (height - e0) * Ramp(u, 0.25f, 0.9f);
                    break;
                }
                case BladeShape.Cleaver: // прямоугольное лезвие
                    edge = -0.003f * Mathf.Sin(Mathf.PI * u);
                    spine = height - 0.006f * Ramp(u, 0.92f, 2f);
                    break;
                case BladeShape.Fillet: // узкое острое лезвие
                {
                    float e0 = 0.30f * height;
                    edge = e0 * Mathf.Pow(u, 2.6f);
                    spine = height - (height - e0) * Ramp(u, 0.2f, 1.15f);
                    break;
                }
                case BladeShape.Krivak: // изогнутое вниз лезвие
                    edge = -0.30f * height * Mathf.Pow(u, 2f) - 0.45f * height * Ramp(u, 0.55f, 2f);
                    spine = height - 1.75f * height * Mathf.Pow(u, 2f);
                    break;
                case BladeShape.Machete: // расширение к кончику и скруглённый носок
                {
                    // The two branches join smoothly in height. At u = 0.82 the first branch gives
                    // spine = height·(1 + 0.30·0.82) = 1.246·height = hMax and edge = −0.003,
                    // which are the values the second branch starts from with r = 1. At u = 1, r =
                    // 0 and both end at vMid.
                    float hMax = height * 1.246f;
                    if (u <= 0.82f)
                    {
                        edge = -0.003f * Mathf.Sin(Mathf.PI / 2f * (u / 0.82f));
                        spine = height * (1f + 0.30f * u);
                    }
                    else
                    {
                        float t = (u - 0.82f) / 0.18f;
                        float r = Mathf.Sqrt(Mathf.Max(0f, 1f - t * t));
                        float vMid = 0.45f * hMax;
                        spine = vMid + (hMax - vMid) * r;
                        edge = vMid - (vMid + 0.003f) * r;
                    }
                    break;
                }
                case BladeShape.ClipMilitary: // клиповое лезвие с прямым обухом до 0.62
                {
                    float e0 = 0.45f * height;
                    edge = e0 * Mathf.Pow(u, 2.5f);
                    spine = u < 0.62f ? height : height - (height - e0) * Mathf.Pow((u - 0.62f) / 0.38f, 1.15f);
                    break;
                }
                case BladeShape.Stiletto: // симметричный клинок
                    // Edge and spine use the same ramp, so the blade narrows symmetrically about
                    // mid-height, and both reach 0.5·height at u = 1.
                    edge = 0.5f * height * Ramp(u, 0.1f, 1.05f);
                    spine = height - 0.5f * height * Ramp(u, 0.1f, 1.05f);
                    break;
                default: // Paring
                {
                    float e0 = 0.25f * height;
                    edge = e0 * u * u * u;
                    spine = height - (height - e0) * Ramp(u, 0.55f, 1.8f);
                    break;
                }
            }
            // The clamp keeps the local blade height non-negative for every shape, so Lerp(edge,
            // spine, v) never crosses itself.
            if (spine < edge)
            {
                spine = edge;
            }
        }

        /// <summary>Полутолщина лезвия: растёт от кромки к обуху и убывает к кончику.</summary>
        private static float HalfThickness(Spec s, float u, float v)
        {
            // The thickness follows a power of v from EdgeHalf at the edge up to SpineHalf at the
            // spine. The taper shrinks that rise to 20% at u = 1. Example: at v = 1, u = 0.5, the
            // half thickness is EdgeHalf + 0.8·(SpineHalf − EdgeHalf).
            float taper = 1f - 0.8f * u * u;
            return EdgeHalf + (s.SpineHalf - EdgeHalf) * Mathf.Pow(Mathf.Clamp01(v), 0.85f) * taper;
        }

        /// <summary>Нож без повреждений лезвия.</summary>
        public static KnifeGeometry Build(KnifeDefinition def)
            => Build(def, BladeDeform.None);

        /// <summary>Нож по его состоянию: определение и повреждения лезвия берутся из состояния.</summary>
        public static KnifeGeometry Build(KnifeState state)
            => Build(state?.Definition, BladeDeform.From(state));

        /// <summary>Нож по определению с заданными повреждениями лезвия.</summary>
        public static KnifeGeometry Build(KnifeDefinition def, BladeDeform deform)
        {
            // A null definition, which also covers a null state, falls back to the first catalog
            // entry.
            def ??= KnifeCatalog.All[0];
            Spec s = SpecFor(def);

            // BladeLengthCm is converted to metres with a floor of 3 cm. TipLost is the fraction
            // cut from the tip, capped at half. Example: a 10 cm blade with TipLost 0.2 gives
            // BladeLength 0.08 m.
            float fullL = Mathf.Max(0.03f, def.BladeLengthCm * 0.01f);
            float lost = Mathf.Clamp(deform.TipLost, 0f, 0.5f);

            var g = new KnifeGeometry
            {
                DefinitionId = def.Id,
                BladeLength = fullL * (1f - lost),
                BladeHeight = s.Height,
                HandleColor = s.Color,
                MetalColor = s.Metal,
                SpineThickness = s.SpineHalf * 2f,
                SingleBevel = def.SingleBevel,
                HandleLength = s.HandleLength + s.BolsterLength + s.GuardLength,
                Mechanism = def.Mechanism,
                Folding = def.Folding,
                Deform = deform,
                RivetCount = Mathf.Max(0, def.RivetCount),
            };
            var fr = new HandleFrame(s, def.Folding);

            // у складного ножа ось сдвинута внутрь рукояти, хвостовик доходит до неё с запасом
            float pivotInset = def.Folding ? Mathf.Clamp(0.3f * s.HandleHeight, 0.004f, 0.007f) : 0f;
            float tangLength = def.Folding ? 2f * pivotInset : 0.012f;

            // The blade has to be built first. BuildBlade stores the profile in g through
            // SetProfile, and BuildFolderHandle reads g.BladeLength, EdgePoint and SpinePoint to
            // place the pivot and search for the closed angle.
            g.BladeMesh = BuildBlade(def, s, fullL, lost, deform.TipBend, tangLength, g);
            BuildHandle(def, s, fr, pivotInset, g);
            return g;
        }

        // ==================================================================== лезвие

        private static Mesh BuildBlade(KnifeDefinition def, Spec spec, float fullL, float lost,
            float bend, float tangLength, KnifeGeometry g)
        {
            int rCount = Rows.Length;
            float fb = fullL * (1f - lost);
            float a = 1f - lost;
            // There is one segment per about 1.5 mm of the remaining length, clamped to 48…200.
            // Example: 0.08 m / 0.0015 ≈ 53 segments, and stations = segments + 1.
            int segs = Mathf.Clamp(Mathf.RoundToInt(fb / 0.0015f), 48, 200); // шаг ~1.5 мм
            if (spec.Shape == BladeShape.Bread)
            {
                segs = Mathf.Max(segs, 160); // мелкие зубцы хлебного ножа
            }
            int stations = segs + 1;

            // односторонняя заточка
            bool flat = def.SingleBevel;

            // продольный профиль по длине лезвия
            var edgeY = new float[stations];
            var spineY = new float[stations];
            var edgeZ = new float[stations]; // средняя линия по z на кромке
            var bendZ = new float[stations];
            // The tip bend offsets z by up to gamma at the tip. Example: fullL 0.1 m with bend 1
            // gives 0.21 × 0.25 × 0.1 = 0.00525 m.
            float gamma = Mathf.Clamp(bend, -1f, 1f) * 0.21f * 0.25f * fullL;
            for (int i = 0; i < stations; i++)
            {
                // u only reaches a = 1 − lost, so a broken blade keeps the full blade's profile
                // cut short instead of being squeezed to the new length.
                float u = i / (float)segs * a;
                Profile(spec, u, out float edge, out float spine);
                edgeY[i] = edge;
                spineY[i] = spine;
                // изгиб кончика смещает лезвие по z
                float bentU = Mathf.Clamp01((u - 0.75f) / 0.25f);
                bendZ[i] = gamma * bentU * bentU;
            }

            // Submesh 0 holds the left face, 1 the right face, and 2 the spine and edge strips,
            // caps, tang and bolster.
            var md = new MeshData(3);
            List<int> left = md.T[0], right = md.T[1];
            int leftStart = md.V.Count;
            for (int i = 0; i < stations; i++)
            {
                float uu = i / (float)segs;
                float u = uu * a;
                for (int r = 0; r < rCount; r++)
                {
                    float v = Rows[r];
                    // x uses u·fullL, so a broken blade ends at a·fullL. UV.x uses uu, so the
                    // texture still spans 0…1 over the remaining length. Vertices go station by
                    // station, with rCount rows each.
                    md.Add(new Vector3(u * fullL, Mathf.Lerp(edgeY[i], spineY[i], v),
                        LeftZ(spec, flat, u, v) + bendZ[i]),
                        new Vector2(uu, v));
                }
            }
            int rightStart = md.V.Count;
            for (int i = 0; i < stations; i++)
            {
                float uu = i / (float)segs;
                float u = uu * a;
                for (int r = 0; r < rCount; r++)
                {
                    float v = Rows[r];
                    md.Add(new Vector3(u * fullL, Mathf.Lerp(edgeY[i], spineY[i], v),
                        RightZ(spec, flat, u, v) + bendZ[i]),
                        new Vector2(uu, v));
                }
            }
            for (int i = 0; i < segs; i++)
            {
                for (int r = 0; r < rCount - 1; r++)
                {
                    // p and pn are neighbouring rows on station i, and q and qn the same rows on
                    // station i + 1. The right face lists each triangle in mirrored order, so the
                    // two faces wind opposite ways.
                    int p = i * rCount + r, q = (i + 1) * rCount + r,
                        pn = i * rCount + r + 1, qn = (i + 1) * rCount + r + 1;
                    left.Add(leftStart + p); left.Add(leftStart + q); left.Add(leftStart + pn);
                    left.Add(leftStart + pn); left.Add(leftStart + q); left.Add(leftStart + qn);
                    right.Add(rightStart + p); right.Add(rightStart + pn); right.Add(rightStart + q);
                    right.Add(rightStart + pn); right.Add(rightStart + qn); right.Add(rightStart + q);
                }
            }

            // полосы обуха и кромки
            List<int> strip = md.T[2];
            // The spine strip has a left/right vertex pair per station at v = 1, and the edge
            // strip the same at v = 0. These vertices are separate from the faces, so the normals
            // crease along spine and edge.
            int sStart = md.V.Count;
            for (int i = 0; i < stations; i++)
            {
                float uu = i / (float)segs, u = uu * a;
                md.Add(new Vector3(u * fullL, spineY[i], LeftZ(spec, flat, u, 1f) + bendZ[i]), new Vector2(uu, 1f));
                md.Add(new Vector3(u * fullL, spineY[i], RightZ(spec, flat, u, 1f) + bendZ[i]), new Vector2(uu, 1f));
            }
            int edgeStart = md.V.Count;
            for (int i = 0; i < stations; i++)
            {
                float uu = i / (float)segs, u = uu * a;
                float zl = LeftZ(spec, flat, u, 0f) + bendZ[i];
                float zr = RightZ(spec, flat, u, 0f) + bendZ[i];
                // edgeZ stores the middle of the two edge sides at each station, the bend
                // included, and SetProfile receives it along with the heights.
                edgeZ[i] = (zl + zr) * 0.5f;
                md.Add(new Vector3(u * fullL, edgeY[i], zl), new Vector2(uu, 0f));
                md.Add(new Vector3(u * fullL, edgeY[i], zr), new Vector2(uu, 0f));
            }
            for (int i = 0; i < segs; i++)
            {
                int s0 = sStart + i * 2, s1 = s0 + 1, s2 = s0 + 2, s3 = s0 + 3;
                strip.Add(s0); strip.Add(s2); strip.Add(s1);
                strip.Add(s1); strip.Add(s2); strip.Add(s3);
                int b0 = edgeStart + i * 2, b1 = b0 + 1, b2 = b0 + 2, b3 = b0 + 3;
                strip.Add(b0); strip.Add(b1); strip.Add(b2);
                strip.Add(b1); strip.Add(b3); strip.Add(b2);
            }

            // торцы лезвия у пятки и у (возможно обломанного) кончика
            AddBladeCap(md, spec, flat, edgeY[0], spineY[0], 0f, 0f, 0f, 0f, Vector3.left);
            AddBladeCap(md, spec, flat, edgeY[stations - 1], spineY[stations - 1],
                a * fullL, a, 1f, bendZ[stations - 1], Vector3.right);

            // хвостовик уходит в рукоять
            float bladeHeightHere = spineY[0] - edgeY[0];
            // The tang is a box from −tangLength to the heel. It spans the middle 80% of the heel
            // height and 95% of the spine thickness, in the strip submesh.
            AddBox(md, 2,
                new Vector3(-tangLength, edgeY[0] + 0.1f * bladeHeightHere, -spec.SpineHalf * 0.95f),
                new Vector3(0f, spineY[0] - 0.1f * bladeHeightHere, spec.SpineHalf * 0.95f),
                new Vector2(0f, 1f));

            // больстер у нескладных ножей, чуть толще рукояти
            if (spec.BolsterLength > 0f && !def.Folding)
            {
                // The bolster tube is 6% larger than the handle section and centred on
                // FixedHandleBaseY. It runs from 2 mm over the blade back to −BolsterLength.
                float shw = spec.HandleHeight * 0.5f * 1.06f;
                float shd = spec.HandleWidth * 0.5f * 1.06f;
                float cy = FixedHandleBaseY(spec);
                AddTube(md, 2, 0.002f, -spec.BolsterLength, cy, shw, shd, spec.Exponent, 0.99f);
            }

            g.SetProfile(edgeY, spineY, edgeZ);
            return md.ToMesh("Blade_" + def.Id);
        }

        /// <summary>Торец лезвия по сечению от кромки к обуху.</summary>
        private static void AddBladeCap(MeshData md, Spec spec, bool single,
            float edgeY, float spineY, float x, float uo, float uvU, float dz, Vector3 normal)
        {
            // A cap below 0.2 mm of height is skipped. This covers tips where Profile makes spine
            // and edge meet.
            if (spineY - edgeY < 0.0002f)
            {
                return;
            }
            var poly = new List<Vector3>();
            var uv = new List<Vector2>();
            for (int r = 0; r < Rows.Length; r++)
            {
                float v = Rows[r];
                poly.Add(new Vector3(x, Mathf.Lerp(edgeY, spineY, v), LeftZ(spec, single, uo, v) + dz));
                uv.Add(new Vector2(uvU, v));
            }
            // The outline goes up the left side from edge to spine and back down the right side,
            // which makes one closed loop of 2 × Rows.Length points for AddFan.
            for (int r = Rows.Length - 1; r >= 0; r--)
            {
                float v = Rows[r];
                poly.Add(new Vector3(x, Mathf.Lerp(edgeY, spineY, v), RightZ(spec, single, uo, v) + dz));
                uv.Add(new Vector2(uvU, v));
            }
            AddFan(md, 2, poly, uv, normal);
        }

        /// <summary>
        /// With a single bevel the left face is flat: its z does not depend on v and only tapers
        /// toward the tip. The right face is that plane minus the full thickness. Example at u = 0:
        /// v = 1 gives left SpineHalf and right −SpineHalf, while v = 0 gives right = SpineHalf −
        /// 2·EdgeHalf, so the edge lies on the flat side.
        /// </summary>
        private static float LeftZ(Spec s, bool single, float u, float v)
            => single ? s.SpineHalf * (1f - 0.8f * u * u) : HalfThickness(s, u, v);

        private static float RightZ(Spec s, bool single, float u, float v)
            => single ? LeftZ(s, true, u, v) - 2f * HalfThickness(s, u, v) : -HalfThickness(s, u, v);

        /// <summary>
        /// The handle centre is placed so that its top lines up with the spine, but never below
        /// half the blade height. chef20: max(0.0225, 0.045 − 0.013) = 0.032; paring: max(0.009,
        /// 0.008) = 0.009.
        /// </summary>
        private static float FixedHandleBaseY(Spec s)
            => Mathf.Max(s.Height * 0.5f, s.Height - s.HandleHeight * 0.5f);

        // ==================================================================== рукоять

        private static void BuildHandle(KnifeDefinition def, Spec spec, HandleFrame fr,
            float pivotInset, KnifeGeometry g)
        {
            // body uses submesh 0 for handle material and 1 for metal. partData is cleared so that
            // index i in it matches parts[i], because AddPart appends to both.
            var body = new MeshData(2);
            var parts = new List<KnifePartGeometry>();
            partData.Clear();

            g.HandleFrontX = fr.X0;
            g.HandleButtX = fr.X1;

            if (fr.Folder)
            {
                BuildFolderHandle(def, spec, fr, pivotInset, body, parts, g);
            }
            else
            {
                BuildFixedHandle(def, spec, fr, body, parts, g);
            }

            // Only the section's centre y is used, at mid-length, for HandleCenter.
            fr.Section(0.5f, out float cyM, out _, out _);
            g.HandleCenter = new Vector3(fr.X(0.5f), cyM, 0f);
            g.HandleBodyMesh = body.ToMesh("HandleBody_" + def.Id);
            g.Parts = parts;

            // The combined mesh merges the body and every part into a single submesh. partData is
            // cleared afterwards, so it holds nothing between calls.
            var combined = new MeshData(1); // рукоять целиком вместе с деталями
            body.AppendTo(combined, 0);
            for (int i = 0; i < parts.Count; i++)
            {
                partData[i].AppendTo(combined, 0);
            }
            partData.Clear();
            g.HandleMesh = combined.ToMesh("Handle_" + def.Id);
        }

        private static KnifePartGeometry AddPart(List<KnifePartGeometry> parts, MeshData md,
            KnifePartKind kind, int index, Vector3 center, PartLook look, Color color, string name)
        {
            // Each part gets its own Mesh, and its MeshData stays in partData until BuildHandle
            // merges it into the combined handle mesh.
            var part = new KnifePartGeometry
            {
                Kind = kind, Index = index, Mesh = md.ToMesh(name),
                Center = center, Look = look, Color = color,
            };
            parts.Add(part);
            partData.Add(md);
            return part;
        }

        /// <summary>Цельная рукоять: тело, кольцо, навершие, упор и заклёпки.</summary>
        private static void BuildFixedHandle(KnifeDefinition def, Spec spec, HandleFrame fr,
            MeshData body, List<KnifePartGeometry> parts, KnifeGeometry g)
        {
            // The main tube spans the whole handle with 40 sections and both ends capped. The
            // ferrule is a 5% larger tube over t 0…FerruleT in the metal submesh, with 4 sections.
            AddRingTube(body, 0, fr, 0f, 1f, 40, 1f, capFront: true, capBack: true);
            if (spec.FerruleT > 0f)
            {
                AddRingTube(body, 1, fr, 0f, spec.FerruleT, 4, 1.05f, capFront: true, capBack: true);
            }
            if (spec.PommelLength > 0f)
            {
                fr.Section(1f, out float c, out float fa, out float fb);
                // The pommel starts 0.5 mm inside the butt so that it overlaps the handle end. It
                // extends PommelLength behind it at 4% over the butt section.
                AddTube(body, 1, fr.X1 + 0.0005f, fr.X1 - spec.PommelLength, c,
                    fa * 1.04f, fb * 1.04f, spec.Exponent, 0f);
            }
            if (spec.GuardLength > 0f)
            {
                var md = new MeshData(1);
                // Hunting example: the handle centre is max(0.015, 0.0165) = 0.0165, so yTop =
                // max(0.03, 0.03) + 0.005 = 0.035 and yBot = min(−0.008, −0.001) = −0.008. zw =
                // max(0.00418, 0.0044) = 0.0044.
                float yTop = Mathf.Max(spec.Height, FixedHandleBaseY(spec) + spec.HandleHeight * 0.5f) + 0.005f;
                float yBot = Mathf.Min(-0.008f, FixedHandleBaseY(spec) - spec.HandleHeight * 0.5f - 0.004f);
                float zw = Mathf.Max(spec.SpineHalf * 2.2f, spec.HandleWidth * 0.2f);
                AddBox(md, 0, new Vector3(-spec.GuardLength, yBot, -zw),
                    new Vector3(0f, yTop, zw), new Vector2(1f, 0.5f));
                AddPart(parts, md, KnifePartKind.Guard, 0, md.Centroid(),
                    spec.Metal == BrassColor ? PartLook.Brass : PartLook.Steel, spec.Metal, "Guard_" + def.Id);
            }

            // заклёпки
            for (int i = 0; i < spec.RivetT.Length; i++)
            {
                float t = spec.RivetT[i];
                // The rivet half length b + 0.4 mm lets the domed heads stand out from both faces.
                // UV u = 1 − t matches the handle's texture coordinate at that point.
                fr.Section(t, out float cyS, out float a, out float b);
                var md = new MeshData(1);
                AddRivet(md, 0, fr.X(t), cyS, spec.RivetRadius, b + 0.0004f, 1f - t);
                AddPart(parts, md, KnifePartKind.Rivet, i, new Vector3(fr.X(t), cyS, 0f),
                    PartLook.Brass, BrassColor, "Rivet" + i + "_" + def.Id);
            }
        }

        /// <summary>Складная рукоять: накладки, вкладыши, пружина, больстеры, ось, заклёпки,
        /// щётка, кольцо-замок и кнопка.</summary>
        private static void BuildFolderHandle(KnifeDefinition def, Spec spec, HandleFrame fr,
            float pivotInset, MeshData body, List<KnifePartGeometry> parts, KnifeGeometry g)
        {
            // The slot is the spine half-thickness plus 0.35 mm per side, e.g. 0.0006 → 0.00095.
            // Liners add 0.7 mm more, and zIn is where the scales' inner faces sit.
            float hb = spec.SpineHalf + 0.00035f;        // полуширина паза под лезвие
            float liner = spec.Liners ? 0.0007f : 0f;     // толщина вкладыша
            float zIn = hb + liner;
            g.SlotHalfWidth = hb;

            // боковые накладки; у мультитула левая накладка — отдельная деталь
            var right = new MeshData(1);
            var left = new MeshData(1);
            // side = 1 builds the scale on +z and −1 on −z. Both run the whole handle with 32
            // sections and keep their own meshes for HandleLeftMesh and HandleRightMesh.
            AddSideShell(left, 0, fr, 0f, 1f, 32, 1f, zIn, 1f, 0f);
            AddSideShell(right, 0, fr, 0f, 1f, 32, -1f, zIn, 1f, 0f);
            g.HandleLeftMesh = left.ToMesh("HandleLeft_" + def.Id);
            g.HandleRightMesh = right.ToMesh("HandleRight_" + def.Id);

            // The right scale is always merged into the body. The left one goes either into the
            // body or out as a separate part, never both.
            right.AppendTo(body, 0);
            if (spec.LeftScaleIsPart)
            {
                fr.Section(0.5f, out float cyS, out _, out float zw);
                AddPart(parts, left, KnifePartKind.HandleScale, 0,
                    new Vector3(fr.X(0.5f), cyS, zw * 0.6f), PartLook.HandleMaterial, spec.Color, "HandleScale_" + def.Id);
            }
            else
            {
                left.AppendTo(body, 0);
            }

            // вкладыши
            if (spec.Liners)
            {
                // A positive flatOuter makes each liner a flat plate from the slot wall at hb out
                // to zIn, 4% shorter in height and trimmed 1% at both ends.
                AddSideShell(body, 1, fr, 0.010f, 0.990f, 32, 1f, hb, 0.96f, zIn);
                AddSideShell(body, 1, fr, 0.010f, 0.990f, 32, -1f, hb, 0.96f, zIn);
            }

            // пружина на спинке
            AddBackStrip(body, spec.MetalSpring ? 1 : 0, fr, 0.015f, 1f, 32, zIn, SpringHeight);

            // больстеры
            if (spec.FrontBolsterT > 0f)
            {
                // Bolsters are 5% taller shells with their inner faces on the slot wall and only 4
                // sections.
                AddSideShell(body, 1, fr, 0f, spec.FrontBolsterT, 4, 1f, hb, 1.05f, 0f);
                AddSideShell(body, 1, fr, 0f, spec.FrontBolsterT, 4, -1f, hb, 1.05f, 0f);
            }
            if (spec.RearBolsterT > 0f)
            {
                AddSideShell(body, 1, fr, 1f - spec.RearBolsterT, 1f, 4, 1f, hb, 1.05f, 0f);
                AddSideShell(body, 1, fr, 1f - spec.RearBolsterT, 1f, 4, -1f, hb, 1.05f, 0f);
            }

            // ось складывания
            float px = -pivotInset;
            float bladeLen = g.BladeLength;
            // A blade point at x = 0.5·L that turns 180° about px lands at 2·px − 0.5·L. The
            // section there gives the handle bottom, and py is set halfway between it (plus 0.6
            // mm) and the blade height.
            float te = Mathf.Clamp01(fr.TAtX(2f * px - 0.5f * bladeLen));
            fr.Section(te, out float cy, out float ha, out _);
            float py = (cy - ha + 0.0006f + spec.Height) * 0.5f;
            Vector3 edge0 = g.EdgePoint(0f);
            Vector3 spine0 = g.SpinePoint(0f);
            float heel = spine0.y - edge0.y;
            // The clamp keeps the pivot within the middle 70% of the heel's height, between 15%
            // above the edge and 15% below the spine.
            py = Mathf.Clamp(py, edge0.y + 0.15f * heel, spine0.y - 0.15f * heel);
            g.PivotPoint = new Vector3(px, py, 0f);
            g.PivotAxis = Vector3.forward;
            g.OpenAngleDeg = 0f;
            // PivotPoint must be set before this call, because FindClosedAngle rotates the blade
            // about it.
            g.ClosedAngleDeg = FindClosedAngle(g, fr);
            fr.Section(Mathf.Clamp01(fr.TAtX(px)), out float cyP, out _, out float hzP);
            // The pivot pin reaches 6% past the section half-width at the pivot, plus 0.3 mm.
            float zSeat = hzP * 1.06f + 0.0003f;

            if (!spec.PivotIsRivet) // ось как часть корпуса
            {
                // Without PivotIsRivet the pivot is a fixed 1.6 mm pin in the body's metal submesh
                // and not a separate part.
                AddRivet(body, 1, px, py, 0.0016f, zSeat, 1f);
            }

            int rivetIndex = 0;
            // The rivet-pivot takes part index 0 only when RivetCount is positive, and the spine
            // rivets then continue from index 1.
            if (spec.PivotIsRivet && g.RivetCount > 0)
            {
                var md = new MeshData(1);
                AddRivet(md, 0, px, py, spec.RivetRadius, zSeat, 1f);
                AddPart(parts, md, KnifePartKind.Rivet, rivetIndex, new Vector3(px, py, 0f),
                    spec.Metal == BrassColor ? PartLook.Brass : PartLook.Steel, spec.Metal, "Rivet" + rivetIndex + "_" + def.Id);
                rivetIndex++;
            }

            // заклёпки у спинки рукояти
            for (int i = 0; i < spec.RivetT.Length && rivetIndex < g.RivetCount; i++, rivetIndex++)
            {
                float t = spec.RivetT[i];
                fr.Section(t, out float cyS, out float a, out float b);
                float y = cyS + a - 0.00125f;
                float z = b * 0.55f + 0.0003f;
                var md = new MeshData(1);
                AddRivet(md, 0, fr.X(t), y, Mathf.Min(spec.RivetRadius, 0.00345f / 2f), z, 1f - t);
                AddPart(parts, md, KnifePartKind.Rivet, rivetIndex, new Vector3(fr.X(t), y, 0f),
                    PartLook.Steel, Steel, "Rivet" + rivetIndex + "_" + def.Id);
            }

            // щётка на торце рукояти с металлическим кольцом
            if (spec.Brush)
            {
                fr.Section(1f, out float cyT, out float hy, out float hz);
                // The bristles get a round section (n = 2) of radius 0.9 × 0.95 × min(hy, hz).
                // They start at the collar's rear face and reach 20 mm further back, and their
                // part centre is the middle of that span.
                float by = Mathf.Min(hy, hz) * 0.95f;
                // The collar is a tube 2% over the butt section that spans 4 mm on either side of
                // the butt, in the body's metal submesh.
                AddTube(body, 1, fr.X1 + 0.004f, fr.X1 - 0.004f, cyT,
                    hy * 1.02f, hz * 1.02f, 2f, 0f);
                var md = new MeshData(1);
                AddTube(md, 0, fr.X1 - 0.004f, fr.X1 - 0.024f, cyT, by * 0.9f, by * 0.9f, 2f, 0f);
                AddPart(parts, md, KnifePartKind.Brush, 0, new Vector3(fr.X1 - 0.014f, cyT, 0f),
                    PartLook.Bristles, BristleColor, "Brush_" + def.Id);
            }

            // кольцо-замок у передней части рукояти, с вырезом 70°
            if (spec.LockRing)
            {
                float tFront = 0.020f;
                // The ring covers t from 0.02 to max(0.07, 0.6·FrontBolsterT); twistlock's 0.13
                // gives 0.078. Its inner surface is 7% and its outer surface 14% beyond the
                // section at the ring's middle.
                float tRear = Mathf.Max(0.070f, spec.FrontBolsterT * 0.6f);
                fr.Section((tFront + tRear) * 0.5f, out float cyR, out float ra, out float rb);
                var md = new MeshData(1);
                AddRingBand(md, 0, fr.X(tFront), fr.X(tRear), cyR,
                    ra * 1.07f, rb * 1.07f, ra * 1.14f, rb * 1.14f,
                    spec.Exponent, 70f);
                var center = new Vector3((fr.X(tFront) + fr.X(tRear)) * 0.5f, cyR, 0f);
                AddPart(parts, md, KnifePartKind.LockRing, 0, center, PartLook.Steel, Steel, "LockRing_" + def.Id);
                g.LockRingCenter = center;
                g.LockRingAxis = Vector3.right; // кольцо вращается вокруг оси ножа
            }

            // кнопка выкидного ножа на боковой накладке
            if (spec.ButtonT >= 0f)
            {
                float t = spec.ButtonT;
                fr.Section(t, out float cyB, out _, out float b);
                float xStud = fr.X(t);
                float zOut = b * 1.06f + 0.0016f;
                var md = new MeshData(1);
                AddStudZ(md, 0, xStud, cyB, b * 0.8f, zOut, 0.0028f, 1f - t);
                AddPart(parts, md, KnifePartKind.Button, 0, new Vector3(xStud, cyB, zOut),
                    PartLook.Steel, Steel, "Button_" + def.Id);
                g.HasButton = true;
                g.ButtonPosition = new Vector3(xStud, cyB, zOut);
                g.ButtonPressDirection = Vector3.back;
            }
        }

        /// <summary>Подбирает угол сложенного лезвия в диапазоне −200…−160° с шагом 0.5°, при
        /// котором кромка и обух меньше всего выходят за рукоять; отклонение от −180° слегка
        /// штрафуется.</summary>
        private static float FindClosedAngle(KnifeGeometry g, HandleFrame fr)
        {
            // Each candidate angle rotates sampled edge and spine points about the pivot in the xy
            // plane and adds up how far they leave the handle. The first angle tried sets the best
            // value, because any sum is below float.MaxValue.
            var pivot = g.PivotPoint;
            float bestAngle = -180f;
            float bestPenetration = float.MaxValue;
            // The steps of 0.5 are exact in float, so the loop tests 81 angles from −200° to
            // −160°.
            for (float angleDeg = -200f; angleDeg <= -160f; angleDeg += 0.5f)
            {
                float theta = angleDeg * Mathf.Deg2Rad;
                float ct = Mathf.Cos(theta), st = Mathf.Sin(theta);
                // The starting penalty of 0.00001 per degree from −180° breaks near-ties toward a
                // straight fold. For example, −170° starts at 0.0001.
                float penetration = 0.00001f * Mathf.Abs(angleDeg + 180f);
                // 25 points are sampled along the edge and 25 along the spine.
                for (int i = 0; i <= 24; i++)
                {
                    float t = i / 24f;
                    for (int side = 0; side < 2; side++)
                    {
                        Vector3 p = side == 0 ? g.EdgePoint(t) : g.SpinePoint(t);
                        float ex = p.x - pivot.x, ey = p.y - pivot.y;
                        float x = pivot.x + ct * ex - st * ey;
                        float y = pivot.y + st * ex + ct * ey;
                        // tt < 0 means the point lies ahead of the handle front X0, and tt > 1
                        // that it lies beyond the butt X1. The distance past the end is added in
                        // both cases.
                        float tt = fr.TAtX(x);
                        if (tt < 0f)
                        {
                            penetration += x - fr.X0;
                            continue;
                        }
                        if (tt > 1f)
                        {
                            penetration += fr.X1 - x;
                            continue;
                        }
                        fr.Section(tt, out float cyH, out float aH, out float bH);
                        // The upper bound is the handle top minus the spring strip, so the blade
                        // must clear the back spring and not only the shell.
                        float upper = cyH + aH - SpringHeight;
                        float lower = cyH - aH;
                        penetration += Mathf.Max(0f, y - upper) + Mathf.Max(0f, lower - y);
                    }
                }
                if (penetration < bestPenetration)
                {
                    bestPenetration = penetration;
                    bestAngle = angleDeg;
                }
            }
            return bestAngle;
        }

        // ==================================================================== детали

        /// <summary>Трубка суперэллиптического сечения вдоль рукояти от t0 до t1 с торцевыми
        /// крышками.</summary>
        private static void AddRingTube(MeshData md, int sub, HandleFrame fr, float t0, float t1,
            int sections, float inflate, bool capFront, bool capBack)
        {
            // Each ring has Ring + 1 vertices, with the last repeating the first at k = Ring, so
            // UV v runs 0…1 without wrapping. The angle starts at −π/2, the bottom of the section.
            float n = fr.S.Exponent;
            int vpr = Ring + 1;
            int start = md.V.Count;
            for (int si = 0; si <= sections; si++)
            {
                float t = Mathf.Lerp(t0, t1, si / (float)sections);
                float x = fr.X(t);
                fr.Section(t, out float cy, out float a, out float b);
                a *= inflate;
                b *= inflate;
                for (int k = 0; k <= Ring; k++)
                {
                    float ang = -Mathf.PI * 0.5f + 2f * Mathf.PI * k / Ring;
                    // SignedPow with 2/n traces a superellipse: n = 2 gives an ellipse, and larger
                    // n such as Box's 5 give a squarer section. Example at 45° with n = 5:
                    // 0.707^0.4 ≈ 0.87 of each half-axis.
                    md.Add(new Vector3(x, cy + a * SignedPow(Mathf.Sin(ang), 2f / n),
                        b * SignedPow(Mathf.Cos(ang), 2f / n)),
                        new Vector2(1f - t, k / (float)Ring));
                }
            }
            // The probe cell is the middle section at ring step 6, a quarter turn from the bottom,
            // and desired is +z. The grid's winding is set so that this cell's normal points to
            // +z.
            AddGrid(md, sub, start, sections + 1, vpr, sections / 2, 6, Vector3.forward);
            if (capFront)
            {
                AddRingCap(md, sub, start, t0, Vector3.right);
            }
            if (capBack)
            {
                AddRingCap(md, sub, start + sections * vpr, t1, Vector3.left);
            }
        }

        private static void AddRingCap(MeshData md, int sub, int ringStart, float t, Vector3 desired)
        {
            var poly = new List<Vector3>();
            var uv = new List<Vector2>();
            // Only the first Ring vertices are used, which leaves out the seam duplicate that
            // would give the fan a zero-length edge.
            for (int k = 0; k < Ring; k++)
            {
                poly.Add(md.V[ringStart + k]);
                uv.Add(new Vector2(1f - t, k / (float)Ring));
            }
            AddFan(md, sub, poly, uv, desired);
        }

        /// <summary>Короткая трубка суперэллиптического сечения между xa и xb с крышками.</summary>
        private static void AddTube(MeshData md, int sub, float xa, float xb, float cy,
            float a, float b, float n, float u)
        {
            int vpr = Ring + 1;
            int start = md.V.Count;
            // The same ring is built at xa and at xb, with one grid band between them. The caps
            // face away from each other along x, whichever way xa and xb are ordered.
            float[] xs = { xa, xb };
            for (int i = 0; i < 2; i++)
            {
                for (int k = 0; k <= Ring; k++)
                {
                    float ang = -Mathf.PI * 0.5f + 2f * Mathf.PI * k / Ring;
                    md.Add(new Vector3(xs[i], cy + a * SignedPow(Mathf.Sin(ang), 2f / n),
                        b * SignedPow(Mathf.Cos(ang), 2f / n)),
                        new Vector2(u, k / (float)Ring));
                }
            }
            AddGrid(md, sub, start, 2, vpr, 0, 6, Vector3.forward);
            Vector3 dir = xb > xa ? Vector3.right : Vector3.left;
            for (int side = 0; side < 2; side++)
            {
                var poly = new List<Vector3>();
                var uv = new List<Vector2>();
                for (int k = 0; k < Ring; k++)
                {
                    poly.Add(md.V[start + side * vpr + k]);
                    uv.Add(new Vector2(u, k / (float)Ring));
                }
                AddFan(md, sub, poly, uv, side == 0 ? -dir : dir);
            }
        }

        /// <summary>Боковая накладка складной рукояти на стороне side: внешняя дуга сечения,
        /// плоская внутренняя грань на z = side·zInner и торцы. flatOuter &gt; 0 делает внешнюю
        /// грань плоской на этом z; inflate увеличивает сечение.</summary>
        private static void AddSideShell(MeshData md, int sub, HandleFrame fr,
            float t0, float t1, int sections, float side, float zInner,
            float inflate, float flatOuter)
        {
            // Arc + 1 points per section sweep the half section from bottom (−π/2) to top (π/2).
            // cos is never negative there, so z is positive before the side sign is applied.
            int vpr = Arc + 1;
            float n = fr.S.Exponent;

            // внешняя грань: дуга снизу (-y) вверх (+y)
            int start = md.V.Count;
            var spineO = new float[sections + 1];
            var bladeO = new float[sections + 1];
            for (int si = 0; si <= sections; si++)
            {
                float t = Mathf.Lerp(t0, t1, si / (float)sections);
                float x = fr.X(t);
                fr.Section(t, out float cy, out float a, out float b);
                a *= inflate;
                // The outer half-width is kept at least 0.8 mm beyond the inner face, and every
                // arc point at least 0.3 mm beyond it, so the shell never folds through the slot
                // wall.
                float zw = Mathf.Max(b * inflate, zInner + 0.0008f);
                for (int k = 0; k <= Arc; k++)
                {
                    float ang = -Mathf.PI * 0.5f + Mathf.PI * k / Arc;
                    float y = cy + a * SignedPow(Mathf.Sin(ang), 2f / n);
                    float z = flatOuter > 0f
                        ? flatOuter
                        : Mathf.Max(zInner + 0.0003f, zw * SignedPow(Mathf.Cos(ang), 2f / n));
                    // The left scale takes UV v 0…0.5 and the right scale 1…0.5, so both share one
                    // texture split into halves.
                    float uv = side > 0f ? 0.5f * k / Arc : 1f - 0.5f * k / Arc;
                    md.Add(new Vector3(x, y, side * z), new Vector2(1f - t, uv));
                    // The bottom and top arc heights are recorded per section so that the inner
                    // flat face can join exactly the arc's ends.
                    if (k == 0)
                    {
                        bladeO[si] = y;
                    }
                    if (k == Arc)
                    {
                        spineO[si] = y;
                    }
                }
            }
            AddGrid(md, sub, start, sections + 1, vpr, sections / 2, 5, new Vector3(0f, 0f, side));

            // внутренняя грань: плоская полоса между верхом и низом дуги на z = side·zInner
            int innerStart = md.V.Count;
            float vBack = side > 0f ? 0f : 1f;
            for (int si = 0; si <= sections; si++)
            {
                float t = Mathf.Lerp(t0, t1, si / (float)sections);
                float x = fr.X(t);
                md.Add(new Vector3(x, spineO[si], side * zInner), new Vector2(1f - t, 0.5f));
                md.Add(new Vector3(x, bladeO[si], side * zInner), new Vector2(1f - t, vBack));
            }
            // The inner face points toward −side, into the slot, opposite the outer face.
            AddGrid(md, sub, innerStart, sections + 1, 2, sections / 2, 0, new Vector3(0f, 0f, -side));

            // торцы: дуга плюс внутренняя грань
            for (int end = 0; end < 2; end++)
            {
                int si = end == 0 ? 0 : sections;
                var poly = new List<Vector3>();
                var uv = new List<Vector2>();
                for (int k = 0; k <= Arc; k++)
                {
                    poly.Add(md.V[start + si * vpr + k]);
                    uv.Add(md.UV[start + si * vpr + k]);
                }
                // The end outline is the arc from bottom to top, then the inner top (spine) point,
                // then the inner bottom (blade) point. The loop closes back to the arc's bottom.
                poly.Add(md.V[innerStart + si * 2]);
                uv.Add(md.UV[innerStart + si * 2]);
                poly.Add(md.V[innerStart + si * 2 + 1]);
                uv.Add(md.UV[innerStart + si * 2 + 1]);
                AddFan(md, sub, poly, uv, end == 0 ? Vector3.right : Vector3.left);
            }
        }

        /// <summary>Полоса пружины по спинке рукояти шириной 2·zHalf и высотой height.</summary>
        private static void AddBackStrip(MeshData md, int sub, HandleFrame fr,
            float t0, float t1, int sections, float zHalf, float height)
        {
            // Top vertices sit on the section top at ±zHalf. The bottom copy is lowered by height,
            // and only top, bottom and the two end quads are built.
            int topStart = md.V.Count;
            for (int si = 0; si <= sections; si++)
            {
                float t = Mathf.Lerp(t0, t1, si / (float)sections);
                float x = fr.X(t);
                fr.Section(t, out float cy, out float a, out _);
                md.Add(new Vector3(x, cy + a,
                    -zHalf), new Vector2(1f - t, 0.5f));
                md.Add(new Vector3(x, cy + a,
                    zHalf), new Vector2(1f - t, 0.5f));
            }
            AddGrid(md, sub, topStart, sections + 1, 2, sections / 2, 0, Vector3.up);
            int botStart = md.V.Count;
            for (int si = 0; si <= sections; si++)
            {
                Vector3 top0 = md.V[topStart + si * 2], top1 = md.V[topStart + si * 2 + 1];
                float uu = md.UV[topStart + si * 2].x;
                md.Add(new Vector3(top0.x, top0.y - height, top0.z), new Vector2(uu, 0.5f));
                md.Add(new Vector3(top1.x, top1.y - height, top1.z), new Vector2(uu, 0.5f));
            }
            AddGrid(md, sub, botStart, sections + 1, 2, sections / 2, 0, Vector3.down);
            // торцы полосы
            for (int end = 0; end < 2; end++)
            {
                int si = end == 0 ? 0 : sections;
                AddQuad(md, sub, md.V[topStart + si * 2], md.V[topStart + si * 2 + 1],
                    md.V[botStart + si * 2 + 1], md.V[botStart + si * 2], md.UV[topStart + si * 2],
                    end == 0 ? Vector3.right : Vector3.left);
            }
        }

        /// <summary>Кольцо-замок между xa и xb: внутреннее сечение (hy, hz), внешнее (y1, z1),
        /// с вырезом gapDeg снизу.</summary>
        private static void AddRingBand(MeshData md, int sub,
            float xa, float xb, float cy,
            float hy, float hz, float y1, float z1, float n, float gapDeg)
        {
            // The band spans from −90 + gap/2 to 270 − gap/2, which leaves the gap centred at the
            // bottom. With 70° it runs −55°…235°, which is 290° in 28 steps.
            float a0 = -90f + gapDeg * 0.5f, a1 = 270f - gapDeg * 0.5f;
            const int steps = 28;
            int vpr = 5;
            int start = md.V.Count;
            for (int i = 0; i <= steps; i++)
            {
                float ang = Mathf.Lerp(a0, a1, i / (float)steps) * Mathf.Deg2Rad;
                float siny = SignedPow(Mathf.Sin(ang), 2f / n);
                float cosz = SignedPow(Mathf.Cos(ang), 2f / n);
                Vector3 p00 = new Vector3(xa, cy + y1 * siny, z1 * cosz);
                Vector3 p10 = new Vector3(xb, cy + y1 * siny, z1 * cosz);
                Vector3 p11 = new Vector3(xb, cy + hy * siny, hz * cosz);
                Vector3 p01 = new Vector3(xa, cy + hy * siny, hz * cosz);
                Vector2 uv = new Vector2(1f, i / (float)steps);
                // The five vertices per step go outer front, outer back, inner back, inner front,
                // and outer front again, closing the band's rectangular cross-section as a grid of
                // 29 rows and 5 columns.
                md.Add(p00, uv); md.Add(p10, uv); md.Add(p11, uv); md.Add(p01, uv); md.Add(p00, uv);
            }
            AddGrid(md, sub, start, 29, vpr, 14, 0, Vector3.up);
            for (int end = 0; end < 2; end++)
            {
                int si = end == 0 ? 0 : steps;
                int c0 = start + si * vpr;
                // The end quads close the band at the gap. Their normal is set from the midpoint
                // one step inside toward the end, so it points into the gap. Indices 1 and 27
                // assume steps = 28.
                int cn = start + (end == 0 ? 1 : 27) * vpr;
                Vector3 mid0 = (md.V[c0] + md.V[c0 + 2]) * 0.5f;
                Vector3 midn = (md.V[cn] + md.V[cn + 2]) * 0.5f;
                AddQuad(md, sub, md.V[c0], md.V[c0 + 1], md.V[c0 + 2], md.V[c0 + 3],
                    md.UV[c0], mid0 - midn);
            }
        }

        /// <summary>Заклёпка поперёк рукояти от −zHalf до zHalf с выпуклыми шляпками.</summary>
        private static void AddRivet(MeshData md, int sub, float cx, float cy, float r,
            float zHalf, float u)
        {
            // A 12-sided cylinder runs along z from −zHalf to zHalf, with the seam vertex
            // duplicated. Each head is a fan whose centre bulges out by 0.35·r to form a low dome.
            const int seg = 12;
            int start = md.V.Count;
            for (int i = 0; i <= seg; i++)
            {
                float ang = 2f * Mathf.PI * i / seg;
                float x = cx + r * Mathf.Cos(ang), y = cy + r * Mathf.Sin(ang);
                md.Add(new Vector3(x, y, -zHalf), new Vector2(u, 0.75f));
                md.Add(new Vector3(x, y, zHalf), new Vector2(u, 0.25f));
            }
            AddGrid(md, sub, start, seg + 1, 2, 0, 0, Vector3.right);
            for (int side = 0; side < 2; side++)
            {
                bool outer = side == 1;
                float z = outer ? zHalf : -zHalf;
                Vector2 flatUv = new Vector2(u, outer ? 0.25f : 0.75f);
                // The outer head sits at +zHalf and the inner one at −zHalf. Their triangle orders
                // are opposite, so each dome faces away from the rivet.
                int center = md.Add(new Vector3(cx, cy, z + (outer ? 1f : -1f) * r * 0.35f), flatUv);
                int ring = md.V.Count;
                for (int i = 0; i < seg; i++)
                {
                    float ang = 2f * Mathf.PI * i / seg;
                    md.Add(new Vector3(cx + r * Mathf.Cos(ang), cy + r * Mathf.Sin(ang), z), flatUv);
                }
                for (int i = 0; i < seg; i++)
                {
                    int next = (i + 1) % seg;
                    if (outer)
                    {
                        md.Tri(sub, center, ring + i, ring + next);
                    }
                    else
                    {
                        md.Tri(sub, center, ring + next, ring + i);
                    }
                }
            }
        }

        /// <summary>Кнопка: цилиндр от z0 до z1 с выпуклым верхом.</summary>
        private static void AddStudZ(MeshData md, int sub, float cx, float cy,
            float z0, float z1, float r, float u)
        {
            // The stud is a 14-sided cylinder from z0 to z1 with a dome 0.3·r high on the z1 end.
            // Only that end gets a cap.
            const int seg = 14;
            int start = md.V.Count;
            for (int i = 0; i <= seg; i++)
            {
                float ang = 2f * Mathf.PI * i / seg;
                float x = cx + r * Mathf.Cos(ang), y = cy + r * Mathf.Sin(ang);
                md.Add(new Vector3(x, y, z0), new Vector2(u, 0.25f));
                md.Add(new Vector3(x, y, z1), new Vector2(u, 0.25f));
            }
            AddGrid(md, sub, start, seg + 1, 2, 0, 0, Vector3.right);
            int cap = md.Add(new Vector3(cx, cy, z1 + r * 0.3f), new Vector2(u, 0.25f));
            int ring = md.V.Count;
            for (int i = 0; i < seg; i++)
            {
                float ang = 2f * Mathf.PI * i / seg;
                md.Add(new Vector3(cx + r * Mathf.Cos(ang), cy + r * Mathf.Sin(ang), z1), new Vector2(u, 0.25f));
            }
            for (int i = 0; i < seg; i++)
            {
                md.Tri(sub, cap, ring + i, ring + (i + 1) % seg);
            }
        }

        /// <summary>
        /// Row positions v from edge (0) to spine (1) are packed closer near the edge, where the
        /// v^0.85 thickness curve changes fastest.
        /// </summary>
        private static readonly float[] Rows = { 0f, 0.03f, 0.08f, 0.16f, 0.28f, 0.42f, 0.58f, 0.74f, 0.88f, 1f };

        /// <summary>
        /// This static list is shared by BuildHandle and AddPart. It is filled in step with the
        /// parts list and emptied at the start and end of each BuildHandle call.
        /// </summary>
        private static readonly List<MeshData> partData = new List<MeshData>();

        /// <summary>
        /// Sizes are in metres, and the …T fields are handle fractions t. RivetT is replaced by
        /// SpecFor when its count does not fit, and ButtonT = −1 means no button.
        /// </summary>
        private sealed class Spec
        {
            public BladeShape Shape;
            public float Height;
            public float SpineHalf;
            public HandleStyle Handle;
            public float HandleLength;
            public float HandleHeight;
            public float HandleWidth;
            public float Exponent;
            public float BolsterLength;
            public Color Color;
            public float FrontBolsterT;
            public float RearBolsterT;
            public bool Liners;
            public bool PivotIsRivet;
            public bool LockRing;
            public float GuardLength;
            public float FerruleT;
            public float PommelLength;
            public bool Brush;
            public bool LeftScaleIsPart;
            public float RivetRadius = 0.0018f;
            public float[] RivetT = Array.Empty<float>();
            public Color Metal = Steel;
            public bool MetalSpring = true;
            public float ButtonT = -1f;
        }

        /// <summary>Накопитель вершин, UV и треугольников по подсеткам.</summary>
        private sealed class MeshData
        {
            /// <summary>
            /// V and UV are parallel lists, and the index returned by Add is valid for both and for
            /// the triangle lists in T.
            /// </summary>
            public readonly List<Vector3> V = new List<Vector3>();
            public readonly List<Vector2> UV = new List<Vector2>();
            /// <summary>Индексы треугольников по подсеткам.</summary>
            public readonly List<int>[] T;

            public MeshData(int submeshes)
            {
                T = new List<int>[submeshes];
                for (int i = 0; i < submeshes; i++)
                {
                    T[i] = new List<int>();
                }
            }

            public int Add(Vector3 v, Vector2 uv)
            {
                V.Add(v);
                UV.Add(uv);
                return V.Count - 1;
            }

            public void Tri(int sub, int a, int b, int c)
            {
                T[sub].Add(a);
                T[sub].Add(b);
                T[sub].Add(c);
            }

            /// <summary>Добавляет вершины и все треугольники в одну подсетку целевой сетки.</summary>
            public void AppendTo(MeshData target, int targetSub)
            {
                // Source indices are shifted by the target's previous vertex count. All source
                // submeshes collapse into targetSub, which is how BuildHandle flattens the body's
                // two submeshes.
                int offset = target.V.Count;
                target.V.AddRange(V);
                target.UV.AddRange(UV);
                for (int sub = 0; sub < T.Length; sub++)
                {
                    for (int i = 0; i < T[sub].Count; i++)
                    {
                        target.T[targetSub].Add(T[sub][i] + offset);
                    }
                }
            }

            public Vector3 Centroid()
            {
                if (V.Count == 0)
                {
                    return Vector3.zero;
                }
                Vector3 c = Vector3.zero;
                for (int i = 0; i < V.Count; i++)
                {
                    c += V[i];
                }
                return c / V.Count;
            }

            public Mesh ToMesh(string name)
            {
                var m = new Mesh { name = name };
                // Above 65000 vertices the mesh switches to 32-bit indices. The default 16-bit
                // format can address at most 65535 vertices.
                if (V.Count > 65000)
                {
                    m.indexFormat = IndexFormat.UInt32;
                }
                m.SetVertices(V);
                m.SetUVs(0, UV);
                m.subMeshCount = T.Length;
                for (int i = 0; i < T.Length; i++)
                {
                    m.SetTriangles(T[i], i);
                }
                // Normals come from the triangles, and tangents need those normals and the UVs, so
                // this order is required.
                m.RecalculateNormals();
                m.RecalculateTangents();
                m.RecalculateBounds();
                return m;
            }
        }

        /// <summary>Рамка рукояти: положение по x и сечение по параметру t от переднего
        /// конца (0) до торца (1).</summary>
        private sealed class HandleFrame
        {
            public readonly Spec S;
            public readonly bool Folder;
            public readonly float X0, X1;
            private readonly float baseCy;

            public HandleFrame(Spec s, bool folder)
            {
                S = s;
                Folder = folder;
                // A folding handle starts 0.5 mm ahead of the heel. A fixed one starts just behind
                // the guard or bolster. Example: chef20 with a 0.012 bolster gets X0 = −0.0115 and
                // X1 = −0.1365.
                X0 = folder ? 0.0005f : (s.GuardLength > 0f ? -s.GuardLength + 0.0003f : -s.BolsterLength + 0.0005f);
                X1 = X0 - s.HandleLength;
                // For folders the handle top sits 1.5 mm above the blade height. For fixed handles
                // the centre comes from FixedHandleBaseY.
                baseCy = folder ? s.Height + 0.0015f - s.HandleHeight * 0.5f : FixedHandleBaseY(s);
            }

            public float X(float t) => Mathf.Lerp(X0, X1, t);

            /// <summary>
            /// This is the inverse of X, so TAtX(X(t)) = t. Points ahead of the front give negative
            /// values and points past the butt give values above 1.
            /// </summary>
            public float TAtX(float x) => (X0 - x) / (X0 - X1);

            /// <summary>Центр по y и полуоси сечения (a по y, b по z) в точке t.</summary>
            public void Section(float t, out float cy, out float a, out float b)
            {
                float ha = S.HandleHeight * 0.5f;
                float hb = S.HandleWidth * 0.5f;
                if (Folder)
                {
                    // Folders use the full HandleWidth as the z half-axis, while fixed handles use
                    // half of it.
                    hb = S.HandleWidth;
                }
                cy = baseCy;
                float sn = Mathf.Sin(Mathf.PI * t);
                float taperStart = 0.9f;
                bool circular = true;
                switch (S.Handle)
                {
                    case HandleStyle.Fish: // сужение и хвост рыбки у торца
                        if (t < 0.8f)
                        {
                            a = ha * (1f - 0.08f * Mathf.Sin(Mathf.PI * t / 0.8f));
                        }
                        else
                        {
                            float tt = (t - 0.8f) / 0.2f;
                            // The tail narrows from 0.92·ha to 0.72·ha over the first 40% of the
                            // last fifth, then flares to 1.27·ha at the butt.
                            a = tt < 0.4f ? ha * (0.92f - 0.2f * (tt / 0.4f)) : ha * (0.72f + 0.55f * ((tt - 0.4f) / 0.6f));
                        }
                        b = hb;
                        circular = false;
                        break;
                    case HandleStyle.Widening: // расширение к торцу
                        a = ha * (0.95f + 0.25f * t);
                        b = hb * (0.9f + 0.3f * t);
                        circular = false;
                        break;
                    case HandleStyle.Chef:
                    {
                        // The smoothstep thickens the last quarter by up to 12% of ha, and the
                        // centre drops 4 mm by the butt.
                        float k = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 0.75f) / 0.25f));
                        a = ha * (0.82f + 0.12f * sn + 0.12f * k);
                        b = hb * (0.88f + 0.10f * sn);
                        cy -= 0.004f * t * t;
                        break;
                    }
                    case HandleStyle.Pear: // грушевидное утолщение к торцу
                        a = ha * (0.95f + 0.35f * Mathf.Pow(t, 1.5f));
                        b = hb * (0.85f + 0.35f * Mathf.Pow(t, 1.5f));
                        break;
                    case HandleStyle.Hook: // загиб торца вниз
                        a = ha * (1f + 0.10f * t);
                        b = hb;
                        cy -= 0.012f * t * t * t;
                        break;
                    case HandleStyle.Box:
                        a = ha;
                        b = hb;
                        taperStart = 0.95f;
                        break;
                    case HandleStyle.Antler: // неровный рог
                        a = ha * (0.85f + 0.10f * sn + 0.06f * Mathf.Sin(17f * t) + 0.04f * Mathf.Sin(41f * t + 1f)
                                  + 0.12f * Mathf.Clamp01((t - 0.85f) / 0.15f));
                        b = hb * (0.85f + 0.05f * sn + 0.08f * Mathf.Sin(23f * t + 0.5f));
                        cy -= 0.006f * t * t;
                        taperStart = 0.95f;
                        break;
                    case HandleStyle.Barrel: // бочонок
                        a = ha * (0.78f + 0.22f * sn);
                        b = hb * (0.78f + 0.22f * sn);
                        circular = false;
                        break;
                    case HandleStyle.Leather: // наборные кольца
                    {
                        // 14 cosine ribs along the handle each trim up to 5% from both half-axes.
                        float ribs = 1f - 0.05f * (0.5f + 0.5f * Mathf.Cos(2f * Mathf.PI * t * 14f));
                        a = ha * (0.86f + 0.10f * sn) * ribs;
                        b = hb * (0.86f + 0.10f * sn) * ribs;
                        circular = false;
                        break;
                    }
                    case HandleStyle.Machete:
                        a = ha * (0.85f + 0.10f * sn + 0.3f * Ramp(t, 0.8f, 2));
                        b = hb * (0.9f + 0.10f * sn);
                        cy -= 0.004f * t;
                        taperStart = 0.95f;
                        break;
                    case HandleStyle.Slim:
                        a = ha * (0.92f + 0.08f * sn);
                        b = hb * (0.9f + 0.10f * sn);
                        break;
                    case HandleStyle.Multi:
                        a = ha;
                        b = hb;
                        taperStart = 0.88f;
                        break;
                    case HandleStyle.Banana: // изогнутая сужающаяся рукоять
                        a = ha * (1f - 0.12f * t);
                        b = hb;
                        cy -= 0.012f * t * t;
                        break;
                    default:
                        a = ha * (0.88f + 0.12f * sn);
                        b = hb * (0.9f + 0.10f * sn);
                        break;
                }
                // Styles that keep circular true round off the end after taperStart. At t = 0.95
                // with start 0.9: k = 0.5, flare ≈ 0.866, shrink ≈ 0.913, falling to 0.35 at t =
                // 1. Folders keep their width.
                if (circular && t > taperStart)
                {
                    float k = (t - taperStart) / (1f - taperStart);
                    float flare = Mathf.Sqrt(Mathf.Max(0f, 1f - k * k));
                    float shrink = Mathf.Lerp(0.35f, 1f, flare);
                    a *= shrink;
                    if (!Folder)
                    {
                        b *= shrink;
                    }
                }
            }
        }

        /// <summary>
        /// Profile switches on these values, and Paring is also its default branch.
        /// </summary>
        private enum BladeShape
        {
            Paring, ClipPoint, Hooked, Chef, Bread, TwistLock, Grafting, Sheepsfoot,
            Spear, DropPoint, Puukko, Boning, Cleaver, Fillet, Krivak, Machete,
            ClipMilitary, Stiletto,
        }

        /// <summary>
        /// HandleFrame.Section switches on these values, and Plain uses its default branch.
        /// </summary>
        private enum HandleStyle
        {
            Plain, Fish, Widening, Chef, Pear, Hook, Box, Antler, Barrel, Leather, Machete,
            Slim, Multi, Banana,
        }
    }
}
