using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Reptile;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Sets serialized fields the way the engine's deserializer does: by reflection, whatever their
    /// access. <see cref="Fill"/> stands for what an author wired in the editor that the host does not
    /// name itself: every serialized reference still unset gets a plain object of its type.
    /// </summary>
    public static class Serialized
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>How deep Fill goes into the objects it makes for unset fields.</summary>
        private const int FillDepth = 4;

        /// <summary>Sets a serialized field, declared on the object's type or any base type.</summary>
        public static T Set<T>(T target, string fieldName, object value)
        {
            Field(target.GetType(), fieldName).SetValue(target, value);
            return target;
        }

        public static TValue Get<TValue>(object target, string fieldName)
        {
            return (TValue)Field(target.GetType(), fieldName).GetValue(target);
        }

        /// <summary>Sets several fields: name, value, name, value...</summary>
        public static T Set<T>(T target, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                Set(target, (string)namesAndValues[i], namesAndValues[i + 1]);
            }
            return target;
        }

        private static FieldInfo Field(Type type, string fieldName)
        {
            for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
            {
                FieldInfo field = declaring.GetField(fieldName, Instance);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(type.Name, fieldName);
        }

        /// <summary>
        /// Gives every unset serialized field a plain value as a saved scene would hold it: strings
        /// empty, serializable classes and collections made, other components on new children named
        /// after the field, data assets created, art a blank placeholder.
        /// </summary>
        public static T Fill<T>(T target) where T : class
        {
            Fill(target, FillDepth);
            return target;
        }

        /// <summary>
        /// As <see cref="Fill"/>, but leaves references to objects in the hierarchy unset: for
        /// components that find or build their parts themselves when they wake.
        /// </summary>
        public static T FillData<T>(T target) where T : class
        {
            Fill(target, FillDepth, false);
            return target;
        }

        private static void Fill(object target, int depth, bool children = true)
        {
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(ScriptableObject) && type != typeof(object); type = type.BaseType)
            {
                if (type.Namespace != null && (type.Namespace.StartsWith("UnityEngine") || type.Namespace.StartsWith("TMPro") || type.Namespace.StartsWith("DG")))
                {
                    // The engine's and libraries' own components start as they construct themselves.
                    continue;
                }
                foreach (FieldInfo field in type.GetFields(Instance))
                {
                    if (!IsSerialized(field) || !IsUnset(field.GetValue(target)))
                    {
                        continue;
                    }
                    if (!children && (field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType)))
                    {
                        continue;
                    }
                    object value = Make(field.FieldType, field.Name, target, depth);
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute)))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField));
        }

        private static bool IsUnset(object value)
        {
            return value == null || (value is UnityEngine.Object o && !o);
        }

        private static object Make(Type type, string name, object owner, int depth)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(AnimationCurve))
            {
                return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            }
            if (Art.IsArt(type))
            {
                return Art.Blank(type, name);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract || depth <= 0)
                {
                    return null;
                }
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                asset.name = name;
                Fill(asset, depth - 1);
                return asset;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                return MakeChild(type, name, owner as Component, depth);
            }
            if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract
                && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null && depth > 0)
            {
                object plain = Activator.CreateInstance(type);
                Fill(plain, depth - 1);
                return plain;
            }
            return null;
        }

        private static object MakeChild(Type type, string name, Component owner, int depth)
        {
            if (type.IsAbstract || type.IsInterface || depth <= 0)
            {
                return null;
            }
            if (owner == null)
            {
                // An asset (or a plain class in one) references prefabs, not scene objects.
                GameObject prefab = Engine.CreatePrefab(() =>
                {
                    GameObject blank = new GameObject(name);
                    if (type != typeof(GameObject) && type != typeof(Transform))
                    {
                        FillData(blank.AddComponent(type));
                    }
                    return blank;
                });
                return type == typeof(GameObject) ? prefab : (object)prefab.GetComponent(type);
            }
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type))
            {
                // Buttons and the like come with their graphic and label.
                // Out of the way of arrow-key navigation, which the host's menus lay out themselves.
                UnityEngine.UI.Selectable control = Ui.Control(type, name, owner.transform, 0, name, false);
                control.navigation = new UnityEngine.UI.Navigation { mode = UnityEngine.UI.Navigation.Mode.None };
                Fill(control, depth - 1);
                return control;
            }
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (type == typeof(Transform))
            {
                return child.transform;
            }
            Component component = child.GetComponent(type) ?? child.AddComponent(type);
            Fill(component, depth - 1);
            return component;
        }
    }
}
