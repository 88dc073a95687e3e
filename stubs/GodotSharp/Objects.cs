// Stand-in of GodotSharp's objects and resources: signals are C# events found by name, properties are
// set by reflection, and a resource is what a path loads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    public class GodotObject : IDisposable
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        [NonSerialized] private readonly List<SignalAwaiter> _awaiters = [];
        [NonSerialized] internal bool Freed;

        public static bool IsInstanceValid(GodotObject instance) => instance is not null && !instance.Freed;

        /// <summary>
        /// Raises the C# event of that name (a [Signal] delegate's event or one of the stand-in's
        /// own), then completes every awaiter of that signal.
        /// </summary>
        public Error EmitSignal(StringName signal, params Variant[] args)
        {
            string name = signal;
            if ((FindMember(GetType(), name) as FieldInfo)?.GetValue(this) is Delegate handler)
            {
                var parameters = handler.GetType().GetMethod("Invoke").GetParameters();
                handler.DynamicInvoke(parameters.Select((p, i) => args[i].To(p.ParameterType)).ToArray());
            }

            foreach (var awaiter in _awaiters.Where(a => a.Signal == name).ToList())
            {
                _awaiters.Remove(awaiter);
                awaiter.Complete(args);
            }

            // This stub always returns Ok, even when no event of that name exists; Godot's
            // EmitSignal returns an error for a signal the object does not have.
            return Error.Ok;
        }

        public SignalAwaiter ToSignal(GodotObject source, StringName signal)
        {
            var awaiter = new SignalAwaiter(signal);
            source._awaiters.Add(awaiter);
            return awaiter;
        }

        /// <summary>
        /// Sets a field or property by its C# name, or by Godot's snake_case name ("modulate" is
        /// Modulate); "modulate:a" sets one member of that value.
        /// </summary>
        public void Set(StringName property, Variant value)
        {
            string[] parts = ((string)property).Split(':');
            // This stub throws on a property name it cannot find, unlike Godot's Set, which leaves
            // the object unchanged.
            var member = FindMember(GetType(), parts[0]) ?? throw new ArgumentException($"No property '{parts[0]}' on {GetType().Name}.");
            object newValue;
            if (parts.Length > 1)
            {
                newValue = GetValue(member, this);
                var inner = FindMember(TypeOf(member), parts[1]);
                SetValue(inner, newValue, value.To(TypeOf(inner)));
            }
            else
            {
                newValue = value.To(TypeOf(member));
            }

            SetValue(member, this, newValue);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Freed = true;
        }

        internal static MemberInfo FindMember(Type type, string name)
        {
            string pascal = string.Concat(name.Split('_').Select(w => w.Length == 0 ? "" : char.ToUpperInvariant(w[0]) + w[1..]));
            for (var t = type; t != null; t = t.BaseType)
            {
                var member = t.GetField(name, Members | BindingFlags.DeclaredOnly) as MemberInfo
                             ?? t.GetProperty(name, Members | BindingFlags.DeclaredOnly)
                             ?? t.GetProperty(pascal, Members | BindingFlags.DeclaredOnly)
                             ?? (MemberInfo)t.GetField(pascal, Members | BindingFlags.DeclaredOnly);
                if (member is not null) return member;
            }

            return null;
        }

        internal static void SetValue(MemberInfo member, object target, object value)
        {
            if (member is FieldInfo field) field.SetValue(target, value);
            else ((PropertyInfo)member).SetValue(target, value);
        }

        internal static Type TypeOf(MemberInfo member) =>
            member is FieldInfo field ? field.FieldType : ((PropertyInfo)member).PropertyType;

        private static object GetValue(MemberInfo member, object target) =>
            member is FieldInfo field ? field.GetValue(target) : ((PropertyInfo)member).GetValue(target);
    }

    /// <summary>What ToSignal gives: completed, on the main loop, by the next emission of the signal.</summary>
    public sealed class SignalAwaiter : INotifyCompletion
    {
        private Action _continuation;
        private Variant[] _result;

        internal SignalAwaiter(string signal) => Signal = signal;

        internal string Signal { get; }

        public bool IsCompleted { get; private set; }

        public SignalAwaiter GetAwaiter() => this;

        public void OnCompleted(Action continuation) => _continuation = continuation;

        public Variant[] GetResult() => _result;

        internal void Complete(Variant[] result)
        {
            _result = result;
            IsCompleted = true;
            _continuation?.Invoke();
        }
    }

    public class RefCounted : GodotObject;

    public class Resource : RefCounted
    {
        public string ResourcePath { get; internal set; } = "";

        /// <summary>From now on, loading that path gives this resource.</summary>
        public void TakeOverPath(string path)
        {
            ResourcePath = path;
            ResourceLoader.Cache[path] = this;
        }
    }

    public class Texture2D : Resource;

    public class AudioStream : Resource;

    public class Theme : Resource;

    public class Font : Resource;

    public class FontFile : Font;

    public class PackedScene : Resource
    {
        private Node _root;

        public Error Pack(Node path)
        {
            // This stub keeps a reference to the live node rather than a snapshot, so changes made
            // to that node after Pack still show up in later Instantiate copies; Godot's Pack
            // saves the node tree's state at the time of the call.
            _root = path;
            return Error.Ok;
        }

        /// <summary>A fresh copy of the packed node each time.</summary>
        public Node Instantiate() => _root.Duplicate();

        public T Instantiate<T>() where T : class => (T)(object)Instantiate();
    }

    public class InputEvent : Resource;

    public class InputEventMouseButton : InputEvent
    {
        public MouseButton ButtonIndex { get; set; }
        public bool Pressed { get; set; }
    }

    public class InputEventMouseMotion : InputEvent;
}
