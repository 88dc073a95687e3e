// Stand-in of GodotSharp's value types, attributes, enums and static helpers: stored values only.
using System;
using System.Globalization;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") : Attribute
    {
        public PropertyHint Hint { get; } = hint;
        public string HintString { get; } = hintString;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ExportGroupAttribute(string name, string prefix = "") : Attribute
    {
        public string Name { get; } = name;
        public string Prefix { get; } = prefix;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GlobalClassAttribute : Attribute;

    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class SignalAttribute : Attribute;

    public enum PropertyHint { None, MultilineText = 18 }
    public enum HorizontalAlignment { Left, Center }
    public enum MouseButton { None, Left }
    public enum Error { Ok }

    public class TextServer
    {
        public enum StructuredTextParser { Default }

        [Flags]
        public enum JustificationFlag : long
        {
            Kashida = 1,
            WordBound = 2,
            SkipLastLine = 32,
            DoNotSkipSingleLine = 128,
        }
    }

    public struct Vector2(float x, float y)
    {
        public float X = x;
        public float Y = y;

        public static Vector2 operator +(Vector2 left, Vector2 right) => new(left.X + right.X, left.Y + right.Y);
        public static Vector2 operator -(Vector2 left, Vector2 right) => new(left.X - right.X, left.Y - right.Y);
        public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y})");
    }

    public struct Vector2I(int x, int y)
    {
        public int X = x;
        public int Y = y;
    }

    public struct Rect2(Vector2 position, Vector2 size)
    {
        public Vector2 Position = position;
        public Vector2 Size = size;
    }

    public struct Color(float r, float g, float b, float a = 1f)
    {
        public float R = r;
        public float G = g;
        public float B = b;
        public float A = a;

        /// <summary>
        /// Unlike Godot's Color.ToHtml, which gives the hex digits without a leading # and includes
        /// alpha by default, this adds # and appends alpha only when it is below 1.
        /// </summary>
        internal readonly string ToHtml()
        {
            static string Byte(float channel) => ((int)Math.Round(Math.Clamp(channel, 0f, 1f) * 255)).ToString("x2");
            return "#" + Byte(R) + Byte(G) + Byte(B) + (A < 1f ? Byte(A) : "");
        }
    }

    /// <summary>Holds any value as an object; the stand-in needs no native variant.</summary>
    public readonly struct Variant
    {
        internal object Obj { get; }

        private Variant(object obj) => Obj = obj;

        public static implicit operator Variant(string from) => new(from);
        public static implicit operator Variant(bool from) => new(from);
        public static implicit operator Variant(float from) => new(from);
        public static implicit operator Variant(Vector2 from) => new(from);
        public static implicit operator Variant(GodotObject from) => new(from);

        public string AsString() => Convert.ToString(Obj, CultureInfo.InvariantCulture) ?? "";

        /// <summary>The value as the type a field, property or handler parameter wants.</summary>
        internal object To(Type type)
        {
            if (type == typeof(Variant)) return this;
            if (Obj is null || type.IsInstanceOfType(Obj)) return Obj;
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(Obj, CultureInfo.InvariantCulture));
            return Convert.ChangeType(Obj, type, CultureInfo.InvariantCulture);
        }

        internal static Variant From(object obj) => new(obj);
    }

    public sealed class StringName(string name)
    {
        private readonly string _name = name ?? "";

        public static implicit operator StringName(string from) => new(from);
        public static implicit operator string(StringName from) => from?._name;
        public override string ToString() => _name;
        public override bool Equals(object obj) => obj is StringName other && other._name == _name;
        public override int GetHashCode() => _name.GetHashCode();
    }

    public sealed class NodePath(string path)
    {
        private readonly string _path = path ?? "";

        public static implicit operator NodePath(string from) => new(from);
        public static implicit operator string(NodePath from) => from?._path;
        public override string ToString() => _path;
    }

    public readonly struct Callable
    {
        private readonly Action _action;

        private Callable(Action action) => _action = action;

        public static Callable From(Action action) => new(action);

        internal void Call() => _action?.Invoke();
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class GD
    {
        public static T Load<T>(string path) where T : class => ResourceLoader.Load<T>(path);

        public static void Print(params object[] what) => Console.Out.WriteLine(string.Concat(what));

        public static void PrintErr(params object[] what) => Console.Error.WriteLine(string.Concat(what));

        public static void PushWarning(params object[] what) => Console.Error.WriteLine("WARNING: " + string.Concat(what));
    }
}

namespace Godot.Collections
{
    public sealed class Array<T> : System.Collections.ObjectModel.Collection<T>
    {
        /// <summary>
        /// This stub's array only wraps the list passed in and has no public constructor, unlike
        /// Godot's Array&lt;T&gt;, which has public constructors and holds its own native storage.
        /// </summary>
        internal Array(System.Collections.Generic.IList<T> items) : base(items)
        {
        }
    }
}
