// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// Object.Instantiate, a deep copy of an object tree with its serialized fields, as Unity's serializer copies them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();

        /// <summary>Copies original's GameObject (with children and components) into the scene; references to
        /// objects inside the copied tree point into the copy, others are kept. Awake runs before it returns.</summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? placement)
        {
            if (!Object.Alive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = asset;
                CopyFields(original, asset, map, 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject root = CopyTree(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            root.name = source.name + "(Clone)";
            Transform rt = root.transform;
            if (parent != null)
            {
                rt.parentValue = parent;
                parent.children.Add(rt);
            }
            if (placement.HasValue)
            {
                rt.position = placement.Value.pos;
                rt.rotation = placement.Value.rot;
            }
            else if (parent == null || worldPositionStays)
            {
                rt.position = source.transform.position;
                rt.rotation = source.transform.rotation;
            }
            Host.ChangeLiveness(root, () => root.outsideScene = false);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, GameObject parentCopy, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            if (parentCopy == null)
            {
                go.outsideScene = true;
            }
            else
            {
                go.transform.parentValue = parentCopy.transform;
                parentCopy.transform.children.Add(go.transform);
            }
            go.activeSelfValue = source.activeSelfValue;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && Object.Alive(c))
                {
                    map[c] = go.AddComponentInternal(c.GetType());
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, go, map);
            }
            return go;
        }

        /// <summary>Serialized fields: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.</summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    object value = CopyValue(f.GetValue(from), f.FieldType, map, depth);
                    if (value != Skip)
                    {
                        f.SetValue(to, value);
                    }
                }
            }
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Delegate).IsAssignableFrom(declared) || depth > 10)
            {
                return Skip;
            }
            if (value == null)
            {
                // A null field of a [Serializable] class type stays null in the copy in this stub,
                // unlike Unity, whose serializer keeps no null for such plain classes and gives
                // the copy a new default instance.
                return declared.IsValueType ? Skip : null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            Type type = value.GetType();
            // In this stub a decimal field is copied, unlike Unity, whose serializer does not
            // serialize decimal, so the clone's field stays at its default.
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array result = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), element, map, depth + 1);
                    result.SetValue(item == Skip ? null : item, i);
                }
                return result;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var result = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object copy = CopyValue(item, element, map, depth + 1);
                    result.Add(copy == Skip ? null : copy);
                }
                return result;
            }
            if (type.IsValueType && type.Namespace == typeof(Vector3).Namespace)
            {
                return value;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType)
            {
                object copy = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : CreateObject(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }

        private static object CreateObject(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
