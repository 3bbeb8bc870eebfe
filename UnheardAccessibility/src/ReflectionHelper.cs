/*
 * Reads, writes and invokes game members by name through reflection, so callers reach game state
 * without compile-time binding to member signatures. The type-name helpers resolve names through
 * FindGameType first. Member reads and writes try a field first and a property second. Method
 * calls run the first overload whose parameters accept the given arguments. The member and invoke
 * helpers catch reflection failures and log them to DebugLogger, so callers get null, false, 0, an
 * empty string or an empty list instead of an exception. The UI helpers walk a GameObject
 * hierarchy for legacy Text, TextMeshPro text, buttons and pointer handlers, and find TextMeshPro
 * by type name only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnheardAccessibility
{
    // Keeps gameplay state access to small, version tolerant reflection calls, so game
    // types and members are looked up by name on live objects at runtime.
    internal static class ReflectionHelper
    {
        /// <summary>
        /// Includes non-public members so private game fields and methods are reachable. Member
        /// reads and writes add BindingFlags.Static on top of these.
        /// </summary>
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Used by the static invoke helpers, which then filter with method.IsStatic, so instance
        /// methods with the same name are skipped.
        /// </summary>
        private const BindingFlags AllFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// First tries the game's Assembly-CSharp through an assembly-qualified name. Then it scans
        /// every loaded assembly and returns the first type with that full name. Null or empty
        /// input, and a name found nowhere, both give null. The name must be namespace qualified,
        /// because Type.GetType and Assembly.GetType do no partial matching.
        /// </summary>
        internal static Type FindGameType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;

            // Type.GetType returns null here instead of throwing, so a miss falls through to the
            // scan.
            Type result = Type.GetType(typeName + ", Assembly-CSharp");
            if (result != null) return result;

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                result = assembly.GetType(typeName, false);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Fields win over properties of the same name, and instance members are not searched. A
        /// lookup or getter failure is logged and gives null, which is the same result as a missing
        /// member, so callers cannot tell the two apart.
        /// </summary>
        internal static object GetStaticMemberValue(string typeName, string name)
        {
            if (string.IsNullOrEmpty(typeName) || string.IsNullOrEmpty(name)) return null;
            Type type = FindGameType(typeName);
            if (type == null) return null;
            try
            {
                FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field.GetValue(null);
                PropertyInfo property = type.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                return property == null ? null : property.GetValue(null, null);
            }
            catch (Exception ex)
            {
                DebugLogger.Log("read static " + name + " failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a fresh list, which is empty when the type is unknown or is not a Component.
        /// Resources.FindObjectsOfTypeAll also returns inactive objects, prefab assets and hidden
        /// objects, so the loop keeps only those that are active in the hierarchy and belong to a
        /// loaded scene.
        /// </summary>
        internal static List<Component> FindActiveComponents(string typeName)
        {
            var result = new List<Component>();
            Type type = FindGameType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type)) return result;

            try
            {
                foreach (UnityEngine.Object obj in Resources.FindObjectsOfTypeAll(type))
                {
                    var component = obj as Component;
                    // scene.IsValid() is false for prefab assets, which have no scene.
                    // activeInHierarchy drops objects whose parent chain is disabled.
                    if (component != null && component.gameObject != null && component.gameObject.activeInHierarchy &&
                        component.gameObject.scene.IsValid())
                    {
                        result.Add(component);
                    }
                }
            }
            catch (Exception ex)
            {
                // Components collected before the exception are still returned.
                DebugLogger.Log("find " + typeName + " failed: " + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Looks on the runtime type of target, including static and non-public members, field
        /// before property. An indexer name with several overloads makes GetProperty throw
        /// AmbiguousMatchException, which is caught and becomes null like a missing member.
        /// </summary>
        internal static object GetMemberValue(object target, string name)
        {
            if (target == null || string.IsNullOrEmpty(name)) return null;
            try
            {
                Type type = target.GetType();
                FieldInfo field = type.GetField(name, InstanceFlags | BindingFlags.Static);
                if (field != null) return field.GetValue(target);
                PropertyInfo property = type.GetProperty(name, InstanceFlags | BindingFlags.Static);
                return property == null ? null : property.GetValue(target, null);
            }
            catch (Exception ex)
            {
                DebugLogger.Log("read " + name + " failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns true only when a field was set or a writable property was assigned. A value of
        /// the wrong type makes SetValue throw, which is logged and gives false.
        /// </summary>
        internal static bool SetMemberValue(object target, string name, object value)
        {
            if (target == null || string.IsNullOrEmpty(name)) return false;
            try
            {
                Type type = target.GetType();
                FieldInfo field = type.GetField(name, InstanceFlags | BindingFlags.Static);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return true;
                }
                PropertyInfo property = type.GetProperty(name, InstanceFlags | BindingFlags.Static);
                // A get-only property is reported as false instead of throwing.
                if (property == null || !property.CanWrite) return false;
                property.SetValue(target, value, null);
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.Log("write " + name + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Non-bool values and missing members both read as false.
        /// </summary>
        internal static bool GetBool(object target, string name)
        {
            object value = GetMemberValue(target, name);
            return value is bool && (bool)value;
        }
        /// <summary>
        /// Missing members and null values read as an empty string. Other values go through
        /// ToString, so an int 3 becomes "3".
        /// </summary>
        internal static string GetString(object target, string name)
        {
            object value = GetMemberValue(target, name);
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Only an exact boxed int converts. A long, short or float member returns 0, as does a
        /// missing one.
        /// </summary>
        internal static int GetInt(object target, string name)
        {
            object value = GetMemberValue(target, name);
            return value is int ? (int)value : 0;
        }

        /// <summary>
        /// Same exact-type rule: a double or int member returns 0.
        /// </summary>
        internal static float GetFloat(object target, string name)
        {
            object value = GetMemberValue(target, name);
            return value is float ? (float)value : 0;
        }

        /// <summary>
        /// Accepts either a LayerMask struct or a raw int mask. Anything else, including a missing
        /// member, gives -5.
        /// </summary>
        internal static int GetLayerMask(object target, string name)
        {
            object value = GetMemberValue(target, name);
            if (value is LayerMask) return ((LayerMask)value).value;
            if (value is int) return (int)value;
            return -5;
        }

        /// <summary>
        /// Returns the GameObject for a GameObject or any Component, and null for anything else.
        /// The typed != checks use Unity's overloaded null test, so a destroyed object also gives
        /// null.
        /// </summary>
        internal static GameObject GetGameObject(object value)
        {
            var gameObject = value as GameObject;
            if (gameObject != null) return gameObject;
            var component = value as Component;
            return component == null ? null : component.gameObject;
        }

        /// <summary>
        /// Null when the type name does not resolve. Otherwise Unity's GetComponent returns the
        /// first component of that type on this object only, not on its children.
        /// </summary>
        internal static Component GetComponent(GameObject gameObject, string typeName)
        {
            if (gameObject == null) return null;
            Type type = FindGameType(typeName);
            return type == null ? null : gameObject.GetComponent(type);
        }
        /// <summary>
        /// Passes an empty argument array, so only a parameterless overload of methodName can
        /// match.
        /// </summary>
        internal static bool InvokeNoArgs(object target, string methodName)
        {
            return Invoke(target, methodName);
        }

        /// <summary>
        /// The method must be an instance method with UnityAction's shape: no parameters and a void
        /// return. Any other signature makes CreateDelegate throw, which is logged and gives null.
        /// An overloaded methodName makes GetMethod throw AmbiguousMatchException, which also ends
        /// in null.
        /// </summary>
        internal static Delegate CreateUnityAction(object target, string methodName)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return null;
            try
            {
                MethodInfo method = target.GetType().GetMethod(methodName, InstanceFlags);
                return method == null
                    ? null
                    : Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), target, method);
            }
            catch (Exception ex)
            {
                DebugLogger.Log("create UnityAction " + methodName + " failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the method's return value, or null for a void method, no matching overload or a
        /// thrown exception. An exception thrown inside the game method arrives wrapped in
        /// TargetInvocationException, so the wrapper's message is what gets logged.
        /// </summary>
        internal static object InvokeResult(object target, string methodName, params object[] args)
        {
            if (target == null) return null;
            try
            {
                MethodInfo method = FindCompatibleMethod(target.GetType(), methodName, args);
                return method == null ? null : method.Invoke(target, args);
            }
            catch (Exception ex)
            {
                DebugLogger.Log("invoke result " + methodName + " failed: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// False unless the call returned a boxed true, so a failed call and a genuine false look
        /// the same.
        /// </summary>
        internal static bool InvokeBool(object target, string methodName, params object[] args)
        {
            object value = InvokeResult(target, methodName, args);
            return value is bool && (bool)value;
        }

        /// <summary>
        /// 0 unless the call returned an exact int.
        /// </summary>
        internal static int InvokeInt(object target, string methodName, params object[] args)
        {
            object value = InvokeResult(target, methodName, args);
            return value is int ? (int)value : 0;
        }

        /// <summary>
        /// Empty for null, void or failed calls. Other results go through ToString.
        /// </summary>
        internal static string InvokeString(object target, string methodName, params object[] args)
        {
            object value = InvokeResult(target, methodName, args);
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Runs the first static overload, in GetMethods order, whose parameter count equals
        /// args.Length and whose parameter types accept each argument's runtime type. Unlike
        /// FindCompatibleMethod, a null argument never matches here, so a call with a null argument
        /// returns false without invoking anything. The return value is discarded.
        /// </summary>
        internal static bool InvokeStatic(string typeName, string methodName, params object[] args)
        {
            Type type = FindGameType(typeName);
            if (type == null) return false;

            try
            {
                foreach (MethodInfo method in type.GetMethods(AllFlags))
                {
                    if (!method.IsStatic || method.Name != methodName) continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != args.Length) continue;

                    bool compatible = true;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (args[i] == null || !parameters[i].ParameterType.IsAssignableFrom(args[i].GetType()))
                        {
                            compatible = false;
                            break;
                        }
                    }
                    if (!compatible) continue;

                    // Returns after the first compatible overload, so only one runs even when
                    // several would fit.
                    method.Invoke(null, args);
                    return true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log("invoke static " + typeName + "." + methodName + " failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Works like InvokeStatic, but ref and out parameters match on their element type, and
        /// null arguments are allowed for reference and Nullable parameters. MethodBase.Invoke
        /// writes ref and out results back into the array, so the caller reads them from args
        /// afterwards. result holds the return value, or null for a void method. Returns true only
        /// when a method was invoked.
        /// </summary>
        internal static bool InvokeStaticWithOutArgs(string typeName, string methodName, object[] args, out object result)
        {
            result = null;
            Type type = FindGameType(typeName);
            if (type == null) return false;

            // A null args means no arguments, so only parameterless overloads match. This local
            // empty array has no out values to read back.
            object[] resolvedArgs = args ?? new object[0];
            try
            {
                foreach (MethodInfo method in type.GetMethods(AllFlags))
                {
                    if (!method.IsStatic || method.Name != methodName) continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length != resolvedArgs.Length) continue;

                    bool compatible = true;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        Type parameterType = parameters[i].ParameterType;
                        // An out int parameter reports its type as Int32&. Unwrapping it lets a
                        // boxed int argument match.
                        if (parameterType.IsByRef) parameterType = parameterType.GetElementType();
                        if (resolvedArgs[i] == null)
                        {
                            // A null placeholder is rejected for a non-nullable value type. For
                            // out int the caller must pass a boxed value such as 0, while null is
                            // accepted for out string.
                            if (parameterType.IsValueType && Nullable.GetUnderlyingType(parameterType) == null)
                            {
                                compatible = false;
                                break;
                            }
                            continue;
                        }
                        if (!parameterType.IsAssignableFrom(resolvedArgs[i].GetType()))
                        {
                            compatible = false;
                            break;
                        }
                    }
                    if (!compatible) continue;

                    // If two overloads accept the same arguments, the one that GetMethods lists
                    // first wins.
                    result = method.Invoke(null, resolvedArgs);
                    return true;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log("invoke static with out args " + typeName + "." + methodName + " failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Instance call by name, with the method's return value dropped. Returns true once a
        /// matching overload ran. Returns false on a null target, no match, or an exception from
        /// the lookup or the method itself.
        /// </summary>
        internal static bool Invoke(object target, string methodName, params object[] args)
        {
            if (target == null) return false;
            try
            {
                MethodInfo method = FindCompatibleMethod(target.GetType(), methodName, args);
                if (method == null) return false;
                method.Invoke(target, args);
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.Log("invoke " + methodName + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the first instance method named methodName with exactly args.Length parameters
        /// where each argument fits. A null fits reference and Nullable parameters, and other
        /// arguments must be assignable by runtime type. No conversions are tried, so a boxed int
        /// does not match a long or float parameter, and optional parameters must still be passed.
        /// Static methods, and private methods declared on base classes, are not returned by this
        /// GetMethods call.
        /// </summary>
        private static MethodInfo FindCompatibleMethod(Type type, string methodName, object[] args)
        {
            foreach (MethodInfo method in type.GetMethods(InstanceFlags))
            {
                if (method.Name != methodName) continue;
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != args.Length) continue;

                bool compatible = true;
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (args[i] == null)
                    {
                        if (parameters[i].ParameterType.IsValueType &&
                            Nullable.GetUnderlyingType(parameters[i].ParameterType) == null)
                        {
                            compatible = false;
                            break;
                        }
                        continue;
                    }
                    if (!parameters[i].ParameterType.IsAssignableFrom(args[i].GetType()))
                    {
                        compatible = false;
                        break;
                    }
                }

                if (compatible) return method;
            }
            return null;
        }
        /// <summary>
        /// Reads an instance field that holds a delegate and calls it with no arguments. A missing
        /// field, or a null or non-delegate value, gives false. A delegate that needs parameters
        /// makes DynamicInvoke throw, which is logged and gives false.
        /// </summary>
        internal static bool InvokeDelegateField(object target, string fieldName)
        {
            if (target == null) return false;
            try
            {
                FieldInfo field = target.GetType().GetField(fieldName, InstanceFlags);
                var callback = field == null ? null : field.GetValue(target) as Delegate;
                if (callback == null) return false;
                callback.DynamicInvoke(Array.Empty<object>());
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.Log("invoke callback " + fieldName + " failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Walks the components on the object and its ancestors, inactive ones included. Returns
        /// the first whose type is the named type or derives from it, so a named base class or
        /// interface also matches.
        /// </summary>
        internal static Component FindComponentInParents(GameObject gameObject, string typeName)
        {
            if (gameObject == null) return null;
            Type type = FindGameType(typeName);
            if (type == null) return null;
            foreach (Component component in gameObject.GetComponentsInParent<Component>(true))
            {
                if (component != null && type.IsAssignableFrom(component.GetType())) return component;
            }
            return null;
        }

        /// <summary>
        /// Same matching as FindComponentInParents, over the object and its descendants in
        /// GetComponentsInChildren order, inactive ones included.
        /// </summary>
        internal static Component FindComponentInChildren(GameObject gameObject, string typeName)
        {
            if (gameObject == null) return null;
            Type type = FindGameType(typeName);
            if (type == null) return null;
            foreach (Component component in gameObject.GetComponentsInChildren<Component>(true))
            {
                if (component != null && type.IsAssignableFrom(component.GetType())) return component;
            }
            return null;
        }

        /// <summary>
        /// First non-empty text under the component's GameObject, button descendants included. It
        /// is trimmed but rich-text tags are kept.
        /// </summary>
        internal static string GetText(Component component)
        {
            return component == null ? string.Empty : GetText(component.gameObject, false);
        }

        /// <summary>
        /// Collects every active, non-empty text under root that is not on or under a Button. Each
        /// one is stripped of tags, trimmed, deduplicated and joined with ". ". Legacy Text is read
        /// first and TextMeshPro second, so all legacy strings come before TMP strings. Example:
        /// "Settings", "&lt;b&gt;Audio&lt;/b&gt;" and a second "Settings" give "Settings. Audio".
        /// </summary>
        internal static string GetPanelText(GameObject root)
        {
            if (root == null) return string.Empty;
            var values = new List<string>();

            foreach (Text text in root.GetComponentsInChildren<Text>(true))
            {
                if (text == null || !text.gameObject.activeInHierarchy || string.IsNullOrEmpty(text.text)) continue;
                // GetComponentsInParent includes the object itself, so a Text sitting on a Button
                // is excluded as well as one nested under it.
                if (text.GetComponentsInParent<Button>(true).Length == 0)
                {
                    AddUniqueText(values, StripRichText(text.text));
                }
            }

            // The second pass reads a string "text" property from components that derive from
            // TMPro.TMP_Text.
            foreach (Component component in root.GetComponentsInChildren<Component>(true))
            {
                if (component == null || !component.gameObject.activeInHierarchy) continue;
                // Walks base types by full name so TextMeshPro needs no compile-time reference.
                // type ends as null when the component does not derive from TMP_Text.
                Type type = component.GetType();
                while (type != null && type.FullName != "TMPro.TMP_Text") type = type.BaseType;
                if (type == null) continue;
                if (component.GetComponentsInParent<Button>(true).Length != 0) continue;
                // A null or non-string value becomes empty after StripRichText, and AddUniqueText
                // then ignores it.
                PropertyInfo property = component.GetType().GetProperty("text", InstanceFlags);
                if (property == null) continue;
                AddUniqueText(values, StripRichText(property.GetValue(component, null) as string));
            }

            return string.Join(". ", values.ToArray());
        }

        /// <summary>
        /// Removes every angle-bracket tag, so "&lt;color=red&gt;Low&lt;/color&gt; HP" becomes "Low
        /// HP". Null gives an empty string.
        /// </summary>
        private static string StripRichText(string text)
        {
            return string.IsNullOrEmpty(text) ? string.Empty : Regex.Replace(text, "<[^>]+>", string.Empty);
        }

        /// <summary>
        /// Skips null, empty and whitespace-only text, and skips exact duplicates after trimming.
        /// The comparison is case sensitive, so "Back" and "back" both stay.
        /// </summary>
        private static void AddUniqueText(List<string> values, string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            string trimmed = text.Trim();
            if (trimmed.Length > 0 && !values.Contains(trimmed)) values.Add(trimmed);
        }

        /// <summary>
        /// Returns the first match, not a list. Legacy Text is checked over the whole hierarchy
        /// before any TextMeshPro, so a legacy label anywhere under root wins over a TMP label
        /// nearer to it. With ignoreButtonDescendants true, texts on or under a Button are skipped.
        /// </summary>
        private static string GetText(GameObject root, bool ignoreButtonDescendants)
        {
            if (root == null) return string.Empty;
            foreach (Text text in root.GetComponentsInChildren<Text>(true))
            {
                if (text == null || !text.gameObject.activeInHierarchy || string.IsNullOrEmpty(text.text)) continue;
                if (!ignoreButtonDescendants || text.GetComponentsInParent<Button>(true).Length == 0)
                {
                    return text.text.Trim();
                }
            }
            foreach (Component component in root.GetComponentsInChildren<Component>(true))
            {
                if (component == null || !component.gameObject.activeInHierarchy) continue;
                Type type = component.GetType();
                while (type != null && type.FullName != "TMPro.TMP_Text") type = type.BaseType;
                if (type == null) continue;
                if (ignoreButtonDescendants && component.GetComponentsInParent<Button>(true).Length > 0) continue;
                PropertyInfo property = component.GetType().GetProperty("text", InstanceFlags);
                if (property == null) continue;
                string value = property.GetValue(component, null) as string;
                // A whitespace-only value passes this check and returns an empty string, which
                // ends the search.
                if (!string.IsNullOrEmpty(value)) return value.Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Falls back to the GameObject's name when no text is found, so a button without any text
        /// is announced by its object name.
        /// </summary>
        internal static string GetButtonLabel(Button button)
        {
            string label = GetText(button);
            return string.IsNullOrEmpty(label) ? button.gameObject.name : label;
        }

        /// <summary>
        /// Searches inactive objects too, then keeps only buttons that are active in the hierarchy
        /// and interactable, in hierarchy order.
        /// </summary>
        internal static List<Button> GetButtons(GameObject root)
        {
            var result = new List<Button>();
            if (root == null) return result;
            foreach (Button button in root.GetComponentsInChildren<Button>(true))
            {
                if (button != null && button.gameObject.activeInHierarchy && button.interactable) result.Add(button);
            }
            return result;
        }

        /// <summary>
        /// Sends a synthetic left-button click to the component's OnPointerClick.
        /// </summary>
        internal static bool InvokePointerClick(Component target)
        {
            return InvokePointerMethod(target, "OnPointerClick");
        }

        /// <summary>
        /// Builds a left-button PointerEventData tied to the current EventSystem, with pointerPress
        /// set to the target's object. It then calls methodName on the target with that data as the
        /// only argument. Returns false with no EventSystem, no such method, an overloaded name or
        /// a thrown exception, logging the exceptions.
        /// </summary>
        internal static bool InvokePointerMethod(Component target, string methodName)
        {
            if (target == null || EventSystem.current == null) return false;
            try
            {
                var data = new PointerEventData(EventSystem.current);
                data.button = PointerEventData.InputButton.Left;
                data.pointerPress = target.gameObject;
                MethodInfo method = target.GetType().GetMethod(methodName, InstanceFlags);

                if (method == null) return false;
                method.Invoke(target, new object[] { data });
                return true;
            }
            catch (Exception ex)
            {
                DebugLogger.Log("pointer activation failed: " + ex.Message);
                return false;
            }
        }
    }
}
