using RenewKnife.Core;
using UnityEngine;

namespace RenewKnife.Game.KnifeModel
{
    /// <summary>
    /// 刀の部品一つ分の幾何データ。
    /// </summary>
    public sealed class KnifePartGeometry
    {
        public KnifePartKind Kind;
        /// <summary>
        /// Only Rivet lookups match on this, as the order key.
        /// </summary>
        public int Index;
        public Mesh Mesh;
        public Vector3 Center;
        public PartLook Look;
        public Color Color;
    }
}
