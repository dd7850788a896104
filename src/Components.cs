/*
 * Declares plain-data Unity ECS components that carry per-entity state with no behavior, plus one
 * static class for the player position. Most components are marked Serializable so Unity can
 * serialize their fields; LocationPositionComponent and FPSCounterComponent are not.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace OpenWorldExplorer
{
    [System.Serializable]
    public struct PlayerTagComponent : IComponentData
    {
        public bool isActive;
    }

    [System.Serializable]
    public struct PlayerModelAnimatorComponent : IComponentData
    {
        public float height;
        public float rotateLimit;

        public float heightDelta;
        public float heightFrequency;

        public float timeShift;

        public float xAngleFrequency;
        public float xAngleDelta;

        public float zAngleFrequency;
        public float zAngleDelta;

        public float xShift;
        public float zShift;
    }

    [System.Serializable]
    public struct CameraTagComponent : IComponentData
    {
        public bool isActive;
    }

    [System.Serializable]
    public struct SpeedComponent : IComponentData
    {
        public float maxValue;
        public float acceleration;
        public float braking;
    }

    [System.Serializable]
    public struct VelocityComponent : IComponentData
    {
        public float3 value;

        public float3 tempVelocity;

        public float horizontalVelocity;
        public float verticalVelocity;
    }

    [System.Serializable]
    public struct DirectionComponent : IComponentData
    {
        public float3 value;
    }

    [System.Serializable]
    public struct PlayerPosition : IComponentData
    {
        public float3 value;
    }

    /// <summary>
    /// A static field outside the ECS world, so it holds a single position for the whole process
    /// and is not tied to any entity.
    /// </summary>
    public static class PlayerState
    {
        public static Vector3 position;
    }

    [System.Serializable]
    public struct PlayerLocationComponent : IComponentData
    {
        public float size;
        public int u;
        public int v;
        public bool positiveU;
        public bool positiveV;
    }

    /// <summary>
    /// Shared component: entities with equal u and v values are stored together in the same chunks,
    /// so changing these values moves an entity to other chunks.
    /// </summary>
    public struct LocationPositionComponent : ISharedComponentData
    {
        public int u;
        public int v;
    }

    [System.Serializable]
    public struct SunlightTagComponent : IComponentData
    {
        public bool isActive;
    }

    [System.Serializable]
    public struct SunlightRotationComponent : IComponentData
    {
        public float xAngle;
        public float yAngle;
        public float rotationSpeed;
    }
    
    public struct FPSCounterComponent : IComponentData
    {
        public float lastSendTime;
        public float sendInterval;
        public float fpsSum;
        public int sumCount;
    }
}
