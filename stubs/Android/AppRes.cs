// Part of the Android stand-in, not an Android API: reads the app's resources the way aapt and
// Resources do. Ids come from the app's Resource class (by reflection), files from the Resources
// folder the build copies next to the binaries (layout, menu, values/strings.xml, drawable).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Host;

static class AppRes
{
    static Type resource;
    static readonly Dictionary<string, Dictionary<string, int>> maps = new();
    static Dictionary<string, string> strings;

    internal static string Dir => Path.Combine(AppContext.BaseDirectory, "Resources");

    internal static void Use(Assembly app)
    {
        lock (maps)
        {
            if (resource?.Assembly == app) return;
            resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested)
                ?? throw new InvalidOperationException($"{app.GetName().Name} has no Resource class");
            maps.Clear();
            strings = null;
        }
    }

    static Dictionary<string, int> Map(string kind)
    {
        lock (maps)
        {
            if (resource == null) throw new InvalidOperationException("No app launched yet");
            if (!maps.TryGetValue(kind, out var m))
                maps[kind] = m = (resource.GetNestedType(kind)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
                    .Where(f => f.IsLiteral && f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue());
            return m;
        }
    }

    internal static int Id(string kind, string name) =>
        Map(kind).TryGetValue(name, out var v) ? v : throw new InvalidOperationException($"Resource.{kind} has no '{name}'");

    internal static string Name(string kind, int value) => Map(kind).FirstOrDefault(p => p.Value == value).Key;

    /// <summary>"@+id/NAME" or "@id/NAME".</summary>
    internal static int IdRef(string reference) => Id("Id", reference.Substring(reference.IndexOf('/') + 1));

    internal static XDocument Xml(string kind, string folder, int id) =>
        XDocument.Load(Path.Combine(Dir, folder, (Name(kind, id) ?? throw new InvalidOperationException($"No Resource.{kind} with value {id}")) + ".xml"));

    static Dictionary<string, string> Strings()
    {
        lock (maps)
            return strings ??= Directory.GetFiles(Path.Combine(Dir, "values"), "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("string"))
                .ToDictionary(e => (string)e.Attribute("name"), e => Regex.Replace(e.Value, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value));
    }

    internal static string String(int id)
    {
        var name = Name("String", id) ?? throw new InvalidOperationException($"NotFoundException: no string with id {id}");
        return Strings().TryGetValue(name, out var s) ? s : throw new InvalidOperationException($"values/strings.xml has no string '{name}'");
    }

    /// <summary>Literal text, or "@string/NAME".</summary>
    internal static string Text(string value) => value != null && value.StartsWith("@string/") ? String(Id("String", value.Substring(8))) : value;
}
