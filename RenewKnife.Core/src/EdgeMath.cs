namespace RenewKnife.Core
{
    /// <summary>Edge geometry shared by the rules that walk the edge segments.</summary>
    public static class EdgeMath
    {
        /// <summary>Number of edge segments; the same constant as <see cref="KnifeState.SegmentCount"/>.</summary>
        public const int SegmentCount = KnifeState.SegmentCount;
    }
}
