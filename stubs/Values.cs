// Stand-in for Unity's value types, written for OpenWorldExplorer because Unity can't run here:
// only the members that the scripts and their host use.
using System;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float _x, float _y, float _width, float _height)
        {
            x = _x;
            y = _y;
            width = _width;
            height = _height;
        }
    }

    /// <summary>
    /// Fields m00 to m33 name row, then column.
    /// </summary>
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity
        {
            get { return new Matrix4x4() { m00 = 1.0f, m11 = 1.0f, m22 = 1.0f, m33 = 1.0f }; }
        }

        public float this[int row, int column]
        {
            get { return (float)Field(row, column).GetValue(this); }
            set
            {
                object boxed = this;
                Field(row, column).SetValue(boxed, value);
                this = (Matrix4x4)boxed;
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 result = new Matrix4x4();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    float sum = 0.0f;
                    for (int i = 0; i < 4; i++)
                    {
                        sum += lhs[row, i] * rhs[i, column];
                    }
                    result[row, column] = sum;
                }
            }
            return result;
        }

        private static FieldInfo Field(int row, int column)
        {
            return typeof(Matrix4x4).GetField("m" + row + column);
        }
    }

    public static class Mathf
    {
        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }

    /// <summary>
    /// 128 bits; the all-zero value is invalid.
    /// </summary>
    public struct Hash128
    {
        private readonly uint u0, u1, u2, u3;

        public Hash128(uint _u0, uint _u1, uint _u2, uint _u3)
        {
            u0 = _u0;
            u1 = _u1;
            u2 = _u2;
            u3 = _u3;
        }

        public bool isValid
        {
            get { return (u0 | u1 | u2 | u3) != 0; }
        }

        public static Hash128 Parse(string hashString)
        {
            uint[] parts = new uint[4];
            for (int i = 0; i < 4; i++)
            {
                parts[i] = Convert.ToUInt32(hashString.Substring(i * 8, 8), 16);
            }
            return new Hash128(parts[0], parts[1], parts[2], parts[3]);
        }
    }
}
