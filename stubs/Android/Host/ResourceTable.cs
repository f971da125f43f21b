// Part of the stand-in device: the app's resources as the phone holds them. Ids and names come from the
// app's Resource class (named by its ResourceDesigner attribute); strings, layouts, animations and
// assets are read from the app's Resources and Assets folders, the manifest from Properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Runtime;

namespace Android.Host
{
    internal static class ResourceTable
    {
        private static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
        {
            ["Animation"] = "anim", ["Attribute"] = "attr", ["Drawable"] = "drawable", ["Id"] = "id",
            ["Layout"] = "layout", ["String"] = "string", ["Style"] = "style"
        };

        private static Dictionary<int, string> _names = new Dictionary<int, string>();
        private static Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static Dictionary<string, string> _strings = new Dictionary<string, string>();
        private static XElement _manifest;

        public static string Root { get; private set; } = AppContext.BaseDirectory;

        public static void Load(Assembly app)
        {
            Root = Path.GetDirectoryName(app.Location);
            var designer = app.GetCustomAttribute<ResourceDesignerAttribute>();
            var resource = app.GetType(designer.FullName, true);
            var names = new Dictionary<int, string>();
            var ids = new Dictionary<string, int>();
            foreach (var nested in resource.GetNestedTypes())
            {
                if (!Kinds.TryGetValue(nested.Name, out var kind)) continue;
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    names[id] = field.Name;
                    ids[kind + "/" + field.Name] = id;
                }
            }
            var strings = new Dictionary<string, string>();
            // Only the unqualified values folder is read, so strings in folders such as values-fr
            // are never used here, unlike Android, which picks the folder that matches the
            // device's locale and configuration.
            var values = Path.Combine(Root, "Resources", "values");
            if (Directory.Exists(values))
            {
                foreach (var file in Directory.GetFiles(values, "*.xml"))
                    foreach (var element in XDocument.Load(file).Root.Elements("string"))
                        strings[(string)element.Attribute("name")] = Unescape(element.Value);
            }
            _manifest = XDocument.Load(Path.Combine(Root, "Properties", "AndroidManifest.xml")).Root;
            (_names, _ids, _strings) = (names, ids, strings);
        }

        /// <summary>Android's string escapes: \' \" \n \\ and outer quotes.</summary>
        private static string Unescape(string value)
        {
            value = value.Trim();
            if (value.Length > 1 && value[0] == '"' && value[^1] == '"') value = value[1..^1];
            return value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Replace("\\\\", "\\");
        }

        public static string Manifest(string attribute)
        {
            return (string)_manifest?.Attributes().FirstOrDefault(a => a.Name.LocalName == attribute);
        }

        /// <summary>0 when there is no such resource, as Resources.GetIdentifier answers.</summary>
        public static int Identifier(string kind, string name)
        {
            return _ids.TryGetValue(kind + "/" + name, out var id) ? id : 0;
        }

        public static string Name(int id)
        {
            return _names.TryGetValue(id, out var name) ? name : throw new Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public static string NameOrNull(int id) => _names.TryGetValue(id, out var name) ? name : null;

        public static string String(int id)
        {
            return _names.TryGetValue(id, out var name) && _strings.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>A layout's text attribute: a @string/ reference or the text itself.</summary>
        public static string Text(string value)
        {
            if (value == null) return "";
            return value.StartsWith("@string/") ? _strings.GetValueOrDefault(value.Substring(8), "") : value;
        }
    }
}
