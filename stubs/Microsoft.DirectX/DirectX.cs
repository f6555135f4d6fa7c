// Stand-in for Managed DirectX 9 (namespace Microsoft.DirectX), which exists only for Windows, in
// the stand-in that draws with System.Drawing: just the members that D3DWrapper calls.
using System.Numerics;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public static Vector3 Empty
        {
            get
            {
                return new Vector3();
            }
        }
    }

    /// <summary>
    /// Row-vector matrix as in Direct3D, handed on to System.Numerics.Matrix4x4.
    /// </summary>
    public struct Matrix
    {
        internal Matrix4x4 m_Value;

        public static Matrix Identity
        {
            get
            {
                return new Matrix { m_Value = Matrix4x4.Identity };
            }
        }

        public static Matrix Translation(float x, float y, float z)
        {
            return new Matrix { m_Value = Matrix4x4.CreateTranslation(x, y, z) };
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            return new Matrix { m_Value = left.m_Value * right.m_Value };
        }
    }
}
