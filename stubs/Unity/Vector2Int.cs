// A stand-in for Unity's Vector2Int, written for this project from its callers; not Unity's code.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Vector2Int
    {
        private int m_X;
        private int m_Y;

        public Vector2Int(int x, int y) { m_X = x; m_Y = y; }

        public int x { get => m_X; set => m_X = value; }
        public int y { get => m_Y; set => m_Y = value; }
    }
}
