// Stand-in of GodotSharp's ResourceLoader: res:// is the folder that holds project.godot; a .tres file
// is parsed (the subset of Godot's text resource format that the game's data uses) into the resource
// class its script names, a picture gives a Texture2D and a sound an AudioStream.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Godot
{
    public static class ResourceLoader
    {
        internal static readonly Dictionary<string, Resource> Cache = [];
        private static string _resRoot;

        /// <summary>
        /// typeHint is ignored in this stub, while Godot uses it to choose a loader.
        /// </summary>
        public static T Load<T>(string path, string typeHint = null) where T : class
        {
            if (!Cache.TryGetValue(path, out var resource))
            {
                resource = LoadFile(path);
                if (resource is null) return null;
                resource.TakeOverPath(path);
            }

            // As in Godot, a resource of another type is an invalid cast.
            return (T)(object)resource;
        }

        public static string[] ListDirectory(string path)
        {
            string folder = Globalize(path);
            if (!Directory.Exists(folder)) return [];
            return Directory.GetDirectories(folder).Select(d => Path.GetFileName(d) + "/")
                .Concat(Directory.GetFiles(folder).Select(Path.GetFileName).Where(f => !f.EndsWith(".import") && !f.EndsWith(".uid")))
                .Order(StringComparer.Ordinal)
                .ToArray();
        }

        /// <summary>project.godot's settings, keyed "section/key" as Godot names them.</summary>
        internal static Dictionary<string, string> ProjectSettings()
        {
            var settings = new Dictionary<string, string>();
            string section = "";
            foreach (var line in File.ReadLines(Globalize("res://project.godot")).Select(l => l.Trim()))
            {
                if (line.StartsWith('[')) section = line.Trim('[', ']') + "/";
                else if (line.Contains('=')) settings[section + line[..line.IndexOf('=')]] = line[(line.IndexOf('=') + 1)..].Trim('"');
            }

            return settings;
        }

        private static string Globalize(string path) => Path.Combine(ResRoot(), path.Replace("res://", ""));

        private static string ResRoot()
        {
            foreach (var start in new[] { Environment.CurrentDirectory, AppContext.BaseDirectory })
            {
                for (var dir = new DirectoryInfo(start); dir != null && _resRoot is null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "src", "project.godot"))) _resRoot = Path.Combine(dir.FullName, "src");
                    else if (File.Exists(Path.Combine(dir.FullName, "project.godot"))) _resRoot = dir.FullName;
                }
            }

            return _resRoot ?? throw new FileNotFoundException("project.godot not found above " + Environment.CurrentDirectory);
        }

        private static Resource LoadFile(string path)
        {
            string file = Globalize(path);
            if (!File.Exists(file))
            {
                GD.PrintErr($"Cannot open file '{path}'.");
                return null;
            }

            switch (Path.GetExtension(file))
            {
                case ".tres":
                    return new TextResource(path, File.ReadAllText(file)).Load();
                // A picture, sound or font gives an empty object whatever the file holds, while
                // Godot loads the imported data.
                case ".png" or ".jpg" or ".svg":
                    return new Texture2D();
                case ".mp3" or ".ogg" or ".wav":
                    return new AudioStream();
                case ".ttf" or ".otf":
                    return new FontFile();
                default:
                    GD.PrintErr($"No loader found for resource: {path}.");
                    return null;
            }
        }

        private sealed record Reference(string Kind, string Id);

        private sealed record Headed(string Tag, Dictionary<string, object> Attributes, List<(string Key, object Value)> Properties);

        /// <summary>Headings ([ext_resource], [sub_resource], [resource]) with their key = value lines.</summary>
        private sealed class TextResource(string path, string text)
        {
            private readonly Dictionary<string, object> _external = [];
            private readonly Dictionary<string, Resource> _sub = [];
            private int _pos;

            public Resource Load()
            {
                Resource main = null;
                string mainType = "Resource";
                foreach (var section in Sections())
                {
                    string id = section.Attributes.GetValueOrDefault("id") as string;
                    switch (section.Tag)
                    {
                        case "ext_resource":
                            string type = (string)section.Attributes["type"], target = (string)section.Attributes["path"];
                            // A script reference becomes the first Resource class whose name
                            // matches the script's file name, while Godot uses the script found at
                            // that path.
                            _external[id] = type == "Script" ? ResourceType(Path.GetFileNameWithoutExtension(target)) : Load<Resource>(target);
                            break;
                        case "sub_resource":
                            _sub[id] = Build(section);
                            break;
                        case "gd_resource":
                            mainType = (string)section.Attributes["type"];
                            break;
                        case "resource":
                            main = Build(section, mainType);
                            break;
                    }
                }

                return main;
            }

            private Resource Build(Headed section, string defaultType = "Resource")
            {
                var script = section.Properties.Where(p => p.Key == "script").Select(p => Resolve(p.Value)).FirstOrDefault();
                var type = script as Type ?? ResourceType((string)section.Attributes.GetValueOrDefault("type", defaultType));
                var resource = (Resource)Activator.CreateInstance(type);
                foreach (var (key, value) in section.Properties.Where(p => p.Key != "script"))
                {
                    var member = GodotObject.FindMember(type, key);
                    if (member is null) GD.PushWarning($"{path}: {type.Name} has no property '{key}'.");
                    else GodotObject.SetValue(member, resource, Convert(value, GodotObject.TypeOf(member)));
                }

                return resource;
            }

            private object Resolve(object value) => value switch
            {
                Reference { Kind: "ExtResource" } r => _external.GetValueOrDefault(r.Id),
                Reference { Kind: "SubResource" } r => _sub.GetValueOrDefault(r.Id),
                _ => value,
            };

            private object Convert(object value, Type target)
            {
                value = Resolve(value);
                if (value is List<object> list && target.IsArray)
                {
                    var array = Array.CreateInstance(target.GetElementType(), list.Count);
                    for (int i = 0; i < list.Count; i++) array.SetValue(Convert(list[i], target.GetElementType()), i);
                    return array;
                }

                return value is null || target.IsInstanceOfType(value) ? value : Variant.From(value).To(target);
            }

            private static Type ResourceType(string name)
            {
                var type = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => a.IsDynamic ? [] : a.GetTypes())
                    .FirstOrDefault(t => t.Name == name && typeof(Resource).IsAssignableFrom(t));
                return type ?? throw new TypeLoadException($"No resource class named '{name}'.");
            }

            private IEnumerable<Headed> Sections()
            {
                Headed current = null;
                for (SkipSpace(); _pos < text.Length; SkipSpace())
                {
                    if (text[_pos] == '[')
                    {
                        _pos++;
                        var attributes = new Dictionary<string, object>();
                        string tag = Word();
                        for (SkipSpace(); text[_pos] != ']'; SkipSpace())
                        {
                            string key = Word();
                            Expect('=');
                            attributes[key] = Value();
                        }

                        _pos++;
                        if (current is not null) yield return current;
                        current = new Headed(tag, attributes, []);
                    }
                    else
                    {
                        int equals = text.IndexOf('=', _pos);
                        string key = text[_pos..equals].Trim();
                        _pos = equals + 1;
                        current?.Properties.Add((key, Value()));
                    }
                }

                if (current is not null) yield return current;
            }

            /// <summary>
            /// Only strings, arrays, booleans, null, numbers and calls are read; unlike Godot's
            /// parser, this one reads no dictionary in braces.
            /// </summary>
            private object Value()
            {
                SkipSpace();
                char c = text[_pos];
                if (c == '"') return QuotedString();
                if (c == '[') return Items(']');

                string word = Word();
                if (word == "true" || word == "false") return word == "true";
                if (word == "null") return null;
                if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) return number;

                if (text[_pos] == '[')
                {
                    // A typed array, Array[Type]([...]): the type is not needed, the element type comes from the property.
                    _pos = text.IndexOf(']', _pos) + 1;
                }

                SkipSpace();
                var args = Items(')');
                // Any call other than Array, ExtResource or SubResource, such as Vector2(1, 2),
                // becomes a Reference that Resolve leaves unchanged, while Godot builds the value.
                return word == "Array" ? args.Single() : new Reference(word, args.FirstOrDefault() as string);
            }

            /// <summary>Values separated by commas, from the opening character at the cursor to <paramref name="close"/>.</summary>
            private List<object> Items(char close)
            {
                var items = new List<object>();
                for (_pos++, SkipSpace(); text[_pos] != close; SkipSpace())
                {
                    items.Add(Value());
                    SkipSpace();
                    if (text[_pos] == ',') _pos++;
                }

                _pos++;
                return items;
            }

            private string QuotedString()
            {
                var builder = new StringBuilder();
                for (_pos++; text[_pos] != '"'; _pos++)
                {
                    if (text[_pos] != '\\')
                    {
                        builder.Append(text[_pos]);
                        continue;
                    }

                    _pos++;
                    builder.Append(text[_pos] switch { 'n' => '\n', 't' => '\t', var other => other });
                }

                _pos++;
                return builder.ToString();
            }

            private string Word()
            {
                SkipSpace();
                int start = _pos;
                while (_pos < text.Length && (char.IsLetterOrDigit(text[_pos]) || "_.-+/".Contains(text[_pos]))) _pos++;
                return text[start.._pos];
            }

            private void Expect(char c)
            {
                SkipSpace();
                if (text[_pos] != c) throw new FormatException($"{path}: '{c}' expected at {_pos}.");
                _pos++;
            }

            private void SkipSpace()
            {
                while (_pos < text.Length && (char.IsWhiteSpace(text[_pos]) || text[_pos] == ';'))
                {
                    if (text[_pos] == ';') _pos = Math.Max(text.IndexOf('\n', _pos), text.Length - 1);
                    _pos++;
                }
            }
        }
    }
}
