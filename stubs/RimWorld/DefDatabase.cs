/*
 * Stand-in for the game's def database and XML def loading. Each child of a file's <Defs> root is
 * a def whose element name is its class; its children set fields of the same name. A list takes
 * <li> items, each of its own Class where the attribute names one, and a def-typed field or item
 * takes a def name that is resolved once all files are loaded, as the game does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public static class DefDatabase<T> where T : Def
    {
        public static readonly List<T> AllDefsListForReading = new List<T>();

        public static void Add(T def) => AllDefsListForReading.Add(def);

        public static T GetNamed(string defName) => AllDefsListForReading.Find(d => d.defName == defName);
    }

    public static class DirectXmlLoader
    {
        private class CrossRef
        {
            public Type type;
            public string defName;
            public Action<object> assign;
        }

        /// <summary>Loads every def in the files into its DefDatabase, then resolves the def names.</summary>
        public static void LoadDefs(IEnumerable<string> files)
        {
            var loaded = new List<Def>();
            var crossRefs = new List<CrossRef>();
            foreach (string file in files)
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    Type type = FindType(element.Name.LocalName);
                    if (type == null)
                    {
                        Log.Error($"Could not find def type {element.Name.LocalName} in {file}");
                        continue;
                    }
                    var def = (Def)Read(element, type, crossRefs);
                    loaded.Add(def);
                    typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new object[] { def });
                }
            }
            foreach (CrossRef crossRef in crossRefs)
            {
                Def def = loaded.Find(d => crossRef.type.IsInstanceOfType(d) && d.defName == crossRef.defName);
                if (def == null)
                    Log.Error($"Could not resolve {crossRef.type.Name} named {crossRef.defName}");
                else
                    crossRef.assign(def);
            }
        }

        private static object Read(XElement element, Type type, List<CrossRef> crossRefs)
        {
            object obj = Activator.CreateInstance(type);
            foreach (XElement child in element.Elements())
            {
                FieldInfo field = type.GetField(child.Name.LocalName);
                if (field == null)
                    Log.Error($"{type.Name} has no field {child.Name.LocalName}");
                else
                    ReadValue(child, field.FieldType, value => field.SetValue(obj, value), crossRefs);
            }
            return obj;
        }

        private static void ReadValue(XElement element, Type type, Action<object> assign, List<CrossRef> crossRefs)
        {
            string text = element.Value.Trim();
            if (typeof(Def).IsAssignableFrom(type))
            {
                crossRefs.Add(new CrossRef { type = type, defName = text, assign = assign });
            }
            else if (type == typeof(Type))
            {
                Type value = FindType(text);
                if (value == null)
                    Log.Error($"Could not find type named {text}");
                else
                    assign(value);
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (XElement li in element.Elements("li"))
                {
                    string className = (string)li.Attribute("Class");
                    Type itemType = className == null ? type.GetGenericArguments()[0] : FindType(className);
                    if (itemType == null)
                        Log.Error($"Could not find type named {className}");
                    else
                        ReadValue(li, itemType, item => list.Add(item), crossRefs);
                }
                assign(list);
            }
            else if (type == typeof(string) || type.IsPrimitive)
            {
                assign(Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            }
            else
            {
                assign(Read(element, type, crossRefs));
            }
        }

        /// <summary>Finds a loaded type by its full name or, failing that, its simple name.</summary>
        private static Type FindType(string name)
        {
            Type[] types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(TypesOf).ToArray();
            return types.FirstOrDefault(t => t.FullName == name) ?? types.FirstOrDefault(t => t.Name == name);
        }

        private static Type[] TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (Exception)
            {
                return new Type[0];
            }
        }
    }
}
