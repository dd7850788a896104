using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace OpenWorldExplorer
{
    /// <summary>
    /// Tile coordinates (u, v); used as a dictionary key.
    /// </summary>
    public struct IntInt
    {
        public int value01;
        public int value02;
    }

    /// <summary>
    /// A tile (u, v) with a flag: emitted for a slot, load (true) or delete (false) for a task.
    /// </summary>
    public struct IntIntBool
    {
        public int intValue01;
        public int intValue02;
        public bool boolValue;
    }

    /// <summary>
    /// A slot index and whether it was found.
    /// </summary>
    public struct IntBool
    {
        public int intValue;
        public bool boolValue;
    }

    /// <summary>
    /// What InitialLoaderProcess reads from the manifest, the global location data and the navmesh.
    /// </summary>
    public class InitialLoaderDataClass
    {
        public bool isFail;
        public AssetBundleManifest manifest;
        public float locationSize;
        public int minU;
        public int maxU;
        public int minV;
        public int maxV;
        public List<Vector3> startPositions;
        public NavMeshData navmesh;
    }
}
