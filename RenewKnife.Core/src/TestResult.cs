namespace RenewKnife.Core
{
    /// <summary>One edge zone's result in the sharpness test.</summary>
    public struct TestResult
    {
        public bool Passed;
        /// <summary>
        /// Score is kept separate from Passed, so a zone that fails still reports how close it
        /// came.
        /// </summary>
        public float Score; // 0–1
        public float[] SnagPositions;
        public string LabelKey;
    }
}
