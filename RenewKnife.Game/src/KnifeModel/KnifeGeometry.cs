/*
 * Holds a knife's shape in knife-body local space and answers geometric queries about it. The
 * blade outline comes from edge-Y, spine-Y and edge-Z sample arrays passed in through SetProfile.
 * The point and height queries read those arrays by linear interpolation along a normalized length
 * t, and X is t times BladeLength. For folding knives, an opening fraction maps to an angle
 * between the closed and open angles. That angle becomes a rotation about PivotAxis through
 * PivotPoint, returned either as a matrix or applied to one point.
 */
using System.Collections.Generic;
using RenewKnife.Core;
using UnityEngine;

namespace RenewKnife.Game.KnifeModel
{
    /// <summary>
    /// 刀の幾何データ。
    /// 刀身メッシュは刀本体ローカルで +X バット→刃／+Y へ／+Z 片側の厚み。
    /// </summary>
    public sealed class KnifeGeometry
    {
        public Mesh BladeMesh;
        public Mesh HandleMesh;
        public float BladeLength;
        public float BladeHeight;
        public Color HandleColor;
        public string DefinitionId;
        public float SpineThickness;
        // 柄の長さと、刀本体ローカルでの柄の中心。
        public float HandleLength;
        public Vector3 HandleCenter;

        public bool SingleBevel;
        // 柄は「胴体」「左の覆い」「右の覆い」を別メッシュで持つ。
        public Mesh HandleBodyMesh;
        public Mesh HandleLeftMesh;
        public Mesh HandleRightMesh;
        public Color MetalColor;          // 金具の色
        public float HandleButtX;         // 柄の X：後端（バット側）
        public float HandleFrontX;        // 柄の X：前端（受け口の側、棟区切りの位置）
        public int RivetCount;            // リベットの数
        public List<KnifePartGeometry> Parts = new List<KnifePartGeometry>();

        // ---- 折りたたみ機構 ----
        public MechanismKind Mechanism;
        public bool Folding;
        public Vector3 PivotAxis = Vector3.forward;   // 刀本体ローカル。既定は Z（厚み方向）
        public Vector3 PivotPoint;                    // 刀本体ローカル。この点を通る軸まわりに回す
        public float OpenAngleDeg;
        public float ClosedAngleDeg;
        public float SlotHalfWidth;                   // 畳んだ時に棟線からはみ出す量
        public bool HasButton;
        public Vector3 ButtonPosition;
        public Vector3 ButtonPressDirection = Vector3.back;
        public Vector3 LockRingCenter;
        public Vector3 LockRingAxis = Vector3.right;     // 既定は X 方向に通す
        public float LockRingLockedAngleDeg = 120f;

        // —— 刀身の反り ——
        public BladeDeform Deform;
        /// <summary>
        /// Evenly spaced samples from t=0 at the butt (X=0) to t=1 at the tip. A null or empty
        /// array makes every sampled value 0.
        /// </summary>
        private float[] edgeY;
        private float[] spineY;
        private float[] edgeZ;

        /// <summary>
        /// Keeps the array references without copying them or checking their lengths. The three
        /// arrays may differ in length because each one is sampled on its own.
        /// </summary>
        internal void SetProfile(float[] edgeYSamples, float[] spineYSamples, float[] edgeZSamples)
        {
            edgeY = edgeYSamples; spineY = spineYSamples; edgeZ = edgeZSamples;
        }

        private static float SampleArray(float[] a, float t)
        {
            if (a == null || a.Length == 0) return 0f;
            if (a.Length == 1) return a[0];
            // Example: with five samples, t=0.3 gives x=1.2, so i=1 and f=0.2, which blends 80% of
            // a[1] with 20% of a[2]. t=1 gives x=4, and the check below returns the last sample.
            float x = Mathf.Clamp01(t) * (a.Length - 1);
            int i = Mathf.FloorToInt(x);
            if (i >= a.Length - 1) return a[a.Length - 1];
            float f = x - i;
            return a[i] + (a[i + 1] - a[i]) * f;
        }

        /// <summary>刃付け側の点（刀本体ローカル）。</summary>
        public Vector3 EdgePoint(float t)
        {
            float tc = Mathf.Clamp01(t);
            return new Vector3(tc * BladeLength, SampleArray(edgeY, tc), SampleArray(edgeZ, tc));
        }

        /// <summary>峰側の点（刀本体ローカル）。</summary>
        public Vector3 SpinePoint(float t)
        {
            float tc = Mathf.Clamp01(t);
            return new Vector3(tc * BladeLength, SampleArray(spineY, tc), 0f);
        }

        /// <summary>
        /// Positive when the spine sample lies above the edge sample in Y.
        /// </summary>
        public float HeightAt(float t) => SampleArray(spineY, t) - SampleArray(edgeY, t);

        /// <summary>
        /// 刃表面の任意の UV 点。刃付け側の点から峰側の点へ補間する。
        /// u が長さ方向、v=0 が刃付け線、v=1 が峰。
        /// </summary>
        public Vector3 PointAtUV(float u, float v)
        {
            Vector3 e = EdgePoint(u), s = SpinePoint(u);
            // The result always lies at z = 0. Only X and the blended Y come from the two points.
            return new Vector3(e.x, Mathf.Lerp(e.y, s.y, Mathf.Clamp01(v)), 0f);
        }

        // —— 可動刃 ——
        // 伸ばす＝開いた向き（OpenAngleDeg）／畳む＝閉じた向き。
        public float BladeAngle(float open01)
        {
            if (!Folding) return OpenAngleDeg;   // 折りたたまない刀（仕込刀など）は伸ばしっぱなし
            // Example: ClosedAngleDeg 0, OpenAngleDeg 180 and open01 0.25 give 45 degrees. Inputs
            // outside 0..1 stop at the end angles.
            return Mathf.Lerp(ClosedAngleDeg, OpenAngleDeg, Mathf.Clamp01(open01));
        }

        public Quaternion BladeRotation(float open01) => Quaternion.AngleAxis(BladeAngle(open01), PivotAxis);

        /// <summary>
        /// 刀本体ローカルで刃に掛ける回転（軸 PivotAxis・原点 PivotPoint）。
        /// </summary>
        public Matrix4x4 BladeMatrix(float open01) =>
            Matrix4x4.Translate(PivotPoint)
            * Matrix4x4.Rotate(BladeRotation(open01))
            * Matrix4x4.Translate(-PivotPoint);

        /// <summary>
        /// 刃の点に <see cref="BladeMatrix"/> と同じ回転を掛けて刀本体ローカルへ移す。
        /// </summary>
        public Vector3 BladeToKnife(Vector3 bladePoint, float open01)
        {
            return PivotPoint + BladeRotation(open01) * (bladePoint - PivotPoint);
        }

        public KnifePartGeometry FindPart(KnifePartKind kind, int index = 0)
        {
            // 種類で探す。リベット（Rivet）だけは Index が並び順を表すキーなので、
            // その場合だけ Index も一致を要求する。
            for (int i = 0; i < Parts.Count; i++)
            {
                if (Parts[i].Kind != kind) continue;
                // Returns the first match in list order. A rivet whose Index never matches gives
                // null.
                if (kind != KnifePartKind.Rivet || Parts[i].Index == index) return Parts[i];
            }
            return null;
        }

        public Vector3 RivetPosition(int i)
        {
            var part = FindPart(KnifePartKind.Rivet, i);
            return part == null ? Vector3.zero : part.Center;
        }

        // リベット頭の点。指定した側の面（メッシュの Z 範囲の端）に置く。
        public Vector3 RivetHeadPoint(int i, BladeSide side)
        {
            var part = FindPart(KnifePartKind.Rivet, i);
            if (part == null || part.Mesh == null) return Vector3.zero;
            Bounds bounds = part.Mesh.bounds;
            // Left takes the largest Z of the mesh bounds and any other side takes the smallest,
            // while X and Y come from the part centre.
            return new Vector3(part.Center.x, part.Center.y, side == BladeSide.Left ? bounds.max.z : bounds.min.z);
        }
    }
}
