// Stand-in for the Unity engine: Instantiate's copy (a hierarchy with its components and serialized fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones objects as Instantiate does: a GameObject with its children and components, the
    /// components' serialized fields copied, and references into the cloned hierarchy re-pointed
    /// at the clones.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 10;
        private static readonly Assembly stubs = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Object result = null;
            Lifecycle.Hold(() => result = CloneHeld(original, parent, worldSpace, position, rotation));
            return result;
        }

        private static Object CloneHeld(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return CloneAsset(original);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CreateHierarchy(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component component && !(component is Transform))
                {
                    CopyFields(component, pair.Value, map);
                }
            }
            Transform t = root.transform;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (worldSpace && parent != null)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
                t.SetParent(parent, true);
            }
            else if (parent != null)
            {
                t.SetParent(parent, false);
            }
            else
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            return map[original];
        }

        /// <summary>Makes the GameObjects and components of the hierarchy, with their transforms' values; fields come after.</summary>
        private static GameObject CreateHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActiveSelf(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            if (source.transform is RectTransform)
            {
                copy.AddComponent(typeof(RectTransform));
            }
            Transform from = source.transform, to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[from] = to;
            if (from is RectTransform)
            {
                CopyFields(from, to, map);
            }
            foreach (Component component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                map[component] = copy.AddComponentOnly(component.GetType());
            }
            foreach (Transform child in from.children)
            {
                GameObject childCopy = CreateHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(to, false);
            }
            return copy;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            if (original is ScriptableObject)
            {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopyFields(original, copy, map);
                Lifecycle.Created((ScriptableObject)copy);
            }
            return copy;
        }

        #region Fields

        /// <summary>
        /// The fields the engine would serialize: for the game's classes the public and [SerializeField]
        /// ones (not static, readonly or [NonSerialized]); for the engine's own classes all of their state.
        /// </summary>
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                {
                    if (field.IsNotSerialized || HoldsDelegates(field.FieldType))
                    {
                        continue;
                    }
                    bool engineOwn = t.Assembly == stubs;
                    if (engineOwn || ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && IsSerializable(field.FieldType)))
                    {
                        fields.Add(field);
                    }
                }
            }
            cached = fields.ToArray();
            fieldCache[type] = cached;
            return cached;
        }

        /// <summary>Delegates (runtime listeners) are never copied, nor lists or arrays of them.</summary>
        private static bool HoldsDelegates(Type type)
        {
            if (type.IsArray)
            {
                type = type.GetElementType();
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                type = type.GetGenericArguments()[0];
            }
            return typeof(Delegate).IsAssignableFrom(type);
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.Assembly == stubs)
            {
                return true;
            }
            // An array or list whose elements are themselves arrays or lists counts as
            // serializable here and is copied; Unity does not serialize nested containers or
            // jagged arrays, so its clones do not copy such fields.
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && type.Assembly != typeof(object).Assembly;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (FieldInfo field in SerializedFields(source.GetType()))
            {
                field.SetValue(target, Remap(field.GetValue(source), map, depth));
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        /// <summary>A copy of a serialized value: objects inside the clone are re-pointed, lists, arrays and plain classes copied.</summary>
        private static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field value stays null in the clone here, even when the field is a list,
                // an array or a serializable plain class; Unity's serializer gives the clone an
                // empty list or array, or a new instance with default values.
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
            }
            Type type = value.GetType();
            // The engine's plain values are copied whole; its serializable structs (a selectable's navigation) are re-pointed.
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Assembly == stubs && !type.IsDefined(typeof(SerializableAttribute), false)))
            {
                return value;
            }
            if (depth >= MaxDepth)
            {
                return type.IsValueType ? value : null;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(Remap(item, map, depth + 1));
                }
                return list;
            }
            if (!IsSerializable(type))
            {
                // Not serialized by the engine: the reference is kept (only the engine's own state gets here).
                return value;
            }
            // The copy keeps the value's runtime type, so a derived object in a field declared as
            // its base class is copied whole; Unity serializes such a field by its declared type
            // and copies only the base class's fields.
            object result = type.IsValueType ? value : CreateInstance(type);
            CopyFields(value, result, map, depth + 1);
            return result;
        }

        private static object CreateInstance(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        #endregion
    }
}
