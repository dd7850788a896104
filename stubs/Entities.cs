// Stand-in for Unity's Entities (ECS 0.x), Collections, Mathematics, Transforms and Rendering
// packages, written for OpenWorldExplorer because Unity can't run here: the entity manager keeps
// entities and their component values; no system runs and nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        Persistent
    }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        /// <summary>
        /// The allocator argument is ignored and the passed array is wrapped, not copied, so later
        /// writes to that array show through; Unity's constructor allocates native memory and
        /// copies the elements into it.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator)
        {
            items = array;
        }

        public int Length
        {
            get { return items.Length; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Only this copy's reference is dropped, so other copies of the struct keep reading the
        /// array; Unity frees the native memory that all copies share.
        /// </summary>
        public void Dispose()
        {
            items = null;
        }
    }
}

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x;
        public float y;
        public float z;

        public float3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }
    }
}

namespace Unity.Entities
{
    public interface IComponentData
    {
    }

    public interface ISharedComponentData
    {
    }

    /// <summary>
    /// Only Index here; Unity's Entity also carries a Version.
    /// </summary>
    public struct Entity
    {
        public int Index;
    }

    public struct ComponentType
    {
        internal Type type;

        public static implicit operator ComponentType(Type _type)
        {
            return new ComponentType() { type = _type };
        }
    }

    public struct EntityArchetype
    {
        internal ComponentType[] types;
    }

    /// <summary>
    /// ToEntityArray gives the entities that hold every type of the query and, with a filter set,
    /// a shared value equal to it.
    /// </summary>
    public class EntityQuery
    {
        private readonly EntityManager manager;
        private readonly ComponentType[] types;
        private object filter;

        internal EntityQuery(EntityManager _manager, ComponentType[] _types)
        {
            manager = _manager;
            types = _types;
        }

        public void SetFilter<T>(T sharedComponent) where T : struct, ISharedComponentData
        {
            filter = sharedComponent;
        }

        public NativeArray<Entity> ToEntityArray(Allocator allocator)
        {
            Entity[] found = manager.entities.Where(pair => types.All(type => pair.Value.ContainsKey(type.type)) &&
                (filter == null || filter.Equals(pair.Value[filter.GetType()]))).Select(pair => pair.Key).ToArray();
            return new NativeArray<Entity>(found, allocator);
        }
    }

    public class EntityManager
    {
        internal readonly Dictionary<Entity, Dictionary<Type, object>> entities = new Dictionary<Entity, Dictionary<Type, object>>();
        private int lastIndex;

        public EntityArchetype CreateArchetype(params ComponentType[] types)
        {
            return new EntityArchetype() { types = types };
        }

        public EntityQuery CreateEntityQuery(params ComponentType[] types)
        {
            return new EntityQuery(this, types);
        }

        public Entity CreateEntity(EntityArchetype archetype)
        {
            Entity entity = new Entity() { Index = ++lastIndex };
            entities.Add(entity, archetype.types.ToDictionary(type => type.type, type => Activator.CreateInstance(type.type)));
            return entity;
        }

        public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
        {
            entities[entity][typeof(T)] = componentData;
        }

        public void SetSharedComponentData<T>(Entity entity, T componentData) where T : struct, ISharedComponentData
        {
            entities[entity][typeof(T)] = componentData;
        }

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData
        {
            return (T)entities[entity][typeof(T)];
        }

        public T GetSharedComponentData<T>(Entity entity) where T : struct, ISharedComponentData
        {
            return (T)entities[entity][typeof(T)];
        }

        public NativeArray<Entity> GetAllEntities(Allocator allocator)
        {
            return new NativeArray<Entity>(entities.Keys.ToArray(), allocator);
        }

        public void DestroyEntity(NativeArray<Entity> entitiesToDestroy)
        {
            for (int i = 0; i < entitiesToDestroy.Length; i++)
            {
                entities.Remove(entitiesToDestroy[i]);
            }
        }
    }

    /// <summary>
    /// World.Active lives across scenes.
    /// </summary>
    public class World
    {
        public static World Active { get; } = new World();

        public EntityManager EntityManager { get; } = new EntityManager();
    }
}

namespace Unity.Transforms
{
    public struct Translation : Entities.IComponentData
    {
        public Mathematics.float3 Value;
    }

    /// <summary>
    /// Empty here, while Unity's Rotation holds a quaternion Value.
    /// </summary>
    public struct Rotation : Entities.IComponentData
    {
    }

    public struct Scale : Entities.IComponentData
    {
        public float Value;
    }

    /// <summary>
    /// Empty here, while Unity's LocalToWorld holds a float4x4 Value.
    /// </summary>
    public struct LocalToWorld : Entities.IComponentData
    {
    }

    public struct Static : Entities.IComponentData
    {
    }
}

namespace Unity.Rendering
{
    public struct RenderMesh : Entities.ISharedComponentData
    {
        public UnityEngine.Mesh mesh;
        public UnityEngine.Material material;
        public UnityEngine.Rendering.ShadowCastingMode castShadows;
        public bool receiveShadows;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
