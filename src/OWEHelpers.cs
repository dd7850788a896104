using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

namespace OpenWorldExplorer
{
    public static class OWEHelpers
    {
        // Offsets of the 3x3 block around a tile, nearest first: the tile itself, its four sides,
        // then its four corners.
        private static readonly int[] loadOffsetsU = { 0, -1, 1, 0, 0, -1, 1, -1, 1 };
        private static readonly int[] loadOffsetsV = { 0, 0, 0, -1, 1, -1, -1, 1, 1 };

        public static void Log(string message)
        {
            Debug.Log(message);
        }

        /// <summary>
        /// The 3x3 block around (u, v), nearest first, without the tiles outside the bounds
        /// (inclusive).
        /// </summary>
        public static IntInt[] FormLoadSequence(int u, int v, int minU, int maxU, int minV, int maxV)
        {
            List<IntInt> sequence = new List<IntInt>();
            for (int i = 0; i < loadOffsetsU.Length; i++)
            {
                int tileU = u + loadOffsetsU[i];
                int tileV = v + loadOffsetsV[i];
                if (tileU >= minU && tileU <= maxU && tileV >= minV && tileV <= maxV)
                {
                    sequence.Add(new IntInt() { value01 = tileU, value02 = tileV });
                }
            }
            return sequence.ToArray();
        }

        /// <summary>
        /// Reads the attributes m00 to m33 (row, then column) of a transform node; an absent one
        /// keeps the identity's value.
        /// </summary>
        public static Matrix4x4 NodeToMatrix(XmlNode node)
        {
            Matrix4x4 matrix = Matrix4x4.identity;
            XmlAttributeCollection attributes = node.Attributes;
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    XmlNode attribute = attributes?.GetNamedItem("m" + row + column);
                    if (attribute != null)
                    {
                        matrix[row, column] = (float)Convert.ToDouble(attribute.Value, CultureInfo.InvariantCulture);
                    }
                }
            }
            return matrix;
        }

        public static Vector3 TfmToPosition(Matrix4x4 m)
        {
            return new Vector3(m.m03, m.m13, m.m23);
        }

        /// <summary>
        /// The lengths of the first three columns.
        /// </summary>
        public static Vector3 TfmToScale(Matrix4x4 m)
        {
            return new Vector3(new Vector3(m.m00, m.m10, m.m20).magnitude,
                               new Vector3(m.m01, m.m11, m.m21).magnitude,
                               new Vector3(m.m02, m.m12, m.m22).magnitude);
        }

        /// <summary>
        /// The link's first folder names the type, case aside: "texture/stone" is a Texture.
        /// </summary>
        public static AssetType GetAssetTypeFromLink(string link)
        {
            string folder = link.Split('/')[0];
            foreach (AssetType type in Enum.GetValues(typeof(AssetType)))
            {
                if (string.Equals(type.ToString(), folder, StringComparison.OrdinalIgnoreCase))
                {
                    return type;
                }
            }
            return AssetType.Unknown;
        }

        public static void IncreaseCounter(Dictionary<string, int> counts, string key)
        {
            int count;
            counts.TryGetValue(key, out count);
            counts[key] = count + 1;
        }

        /// <summary>
        /// a then b, repeats kept: each entry stands for one counter increase.
        /// </summary>
        public static string[] UnionArrays(string[] a, string[] b)
        {
            string[] union = new string[a.Length + b.Length];
            a.CopyTo(union, 0);
            b.CopyTo(union, a.Length);
            return union;
        }
    }
}
