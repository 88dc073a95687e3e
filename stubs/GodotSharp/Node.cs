// Stand-in of GodotSharp's Node: the tree (parent, children, names), its enter/ready/exit order,
// freeing at the end of the frame, and Duplicate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
    public class Node : GodotObject
    {
        [NonSerialized] private readonly List<Node> _children = [];
        [NonSerialized] private Node _parent;
        [NonSerialized] private SceneTree _tree;
        [NonSerialized] private bool _isReady;

        public event Action TreeExited;

        public StringName Name { get; set; } = "";

        internal IReadOnlyList<Node> Children => _children;

        public virtual void _EnterTree()
        {
        }

        public virtual void _ExitTree()
        {
        }

        public virtual void _Ready()
        {
        }

        public void AddChild(Node node)
        {
            if (node._parent is not null)
            {
                GD.PrintErr($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node._parent.Name}'.");
                return;
            }

            if (string.IsNullOrEmpty(node.Name)) node.Name = node.GetType().Name;
            node._parent = this;
            _children.Add(node);
            if (_tree is null) return;

            node.Enter(_tree);
            node.ReadyBottomUp();
        }

        internal void RemoveChild(Node node)
        {
            if (!_children.Remove(node)) return;
            node._parent = null;
            if (_tree is not null) node.Exit();
        }

        public void QueueFree() => SceneTree.QueueFree(this);

        public Node GetParent() => _parent;

        public T GetParent<T>() where T : class => _parent as T;

        public void MoveChild(Node childNode, int toIndex)
        {
            _children.Remove(childNode);
            // Clamps toIndex into range, so -1 moves the child to the front, while Godot counts a
            // negative index from the end.
            _children.Insert(Math.Clamp(toIndex, 0, _children.Count), childNode);
        }

        public int GetChildCount() => _children.Count;

        public Collections.Array<Node> GetChildren() => new(_children.ToList());

        /// <summary>
        /// Only plain child names separated by '/' are followed; unlike Godot, the stub does not
        /// handle "..", absolute paths or %unique names.
        /// </summary>
        public T GetNode<T>(NodePath path) where T : class
        {
            Node node = this;
            foreach (var name in ((string)path).Split('/'))
            {
                node = node?._children.FirstOrDefault(c => c.Name == name);
            }

            return node as T ?? throw new InvalidCastException($"Node not found: '{path}' from '{Name}'.");
        }

        public SceneTree GetTree() => _tree;

        public Tween CreateTween() => new(this);

        /// <summary>
        /// A new node of the same class with the stored values and a copy of each child; exported
        /// fields that point into this node's subtree point into the copy.
        /// </summary>
        public Node Duplicate(int flags = 15)
        {
            var copies = new Dictionary<Node, Node>();
            var copy = DuplicateTree(copies);
            foreach (var (original, duplicate) in copies)
            {
                foreach (var field in ExportedFields(original.GetType()))
                {
                    if (field.GetValue(original) is Node target && copies.TryGetValue(target, out var copied))
                        field.SetValue(duplicate, copied);
                }
            }

            return copy;
        }

        internal IEnumerable<Node> SelfAndDescendants() => _children.ToList().SelectMany(c => c.SelfAndDescendants()).Prepend(this);

        internal void Enter(SceneTree tree)
        {
            _tree = tree;
            _EnterTree();
            foreach (var child in _children.ToList()) child.Enter(tree);
        }

        internal void Free()
        {
            foreach (var child in _children.ToList()) child.Free();
            Dispose();
        }

        private void ReadyBottomUp()
        {
            foreach (var child in _children.ToList()) child.ReadyBottomUp();
            if (_isReady || _tree is null) return;
            _isReady = true;
            _Ready();
        }

        private void Exit()
        {
            foreach (var child in _children.ToList()) child.Exit();
            _ExitTree();
            _tree = null;
            TreeExited?.Invoke();
        }

        private Node DuplicateTree(Dictionary<Node, Node> copies)
        {
            var copy = (Node)Activator.CreateInstance(GetType(), nonPublic: true);
            for (var type = GetType(); type != typeof(GodotObject); type = type.BaseType)
            {
                bool standIn = type.Assembly == typeof(Node).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool stored = standIn
                        ? !field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(field.FieldType)
                        : IsExported(field);
                    if (stored) field.SetValue(copy, field.GetValue(this));
                }
            }

            copies[this] = copy;
            foreach (var child in _children) copy.AddChild(child.DuplicateTree(copies));
            return copy;
        }

        private static IEnumerable<FieldInfo> ExportedFields(Type type)
        {
            for (var t = type; t.Assembly != typeof(Node).Assembly; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsExported(field)) yield return field;
                }
            }
        }

        /// <summary>An [Export] field, or the backing field of an [Export] property.</summary>
        private static bool IsExported(FieldInfo field)
        {
            if (field.IsDefined(typeof(ExportAttribute))) return true;
            if (!field.Name.StartsWith('<')) return false;
            string property = field.Name[1..field.Name.IndexOf('>')];
            return field.DeclaringType.GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                ?.IsDefined(typeof(ExportAttribute)) == true;
        }
    }

    /// <summary>Runs on Godot's default wait time, one second, from when it is ready if it autostarts.</summary>
    public class Timer : Node
    {
        /// <summary>
        /// Fixed here, while Godot's Timer has a settable WaitTime; the stub also has no Start, so
        /// only Autostart runs it.
        /// </summary>
        private const double WaitTime = 1.0;

        [NonSerialized] private double _timeLeft = -1;

        public event Action Timeout;

        public bool Autostart { get; set; }

        public override void _Ready()
        {
            if (Autostart) _timeLeft = WaitTime;
        }

        internal void Advance(double delta)
        {
            if (_timeLeft < 0) return;
            _timeLeft -= delta;
            if (_timeLeft > 0) return;
            _timeLeft = WaitTime;
            Timeout?.Invoke();
        }
    }

    public class AudioStreamPlayer : Node
    {
        public event Action Finished;

        public AudioStream Stream { get; set; }
        public StringName Bus { get; set; } = "Master";

        /// <summary>The stand-in has no sound: a clip plays until the next frame, then finishes.</summary>
        public bool Playing { get; private set; }

        /// <summary>
        /// fromPosition is ignored, while Godot starts playback from that point.
        /// </summary>
        public void Play(float fromPosition = 0f) => Playing = Stream is not null;

        public void Stop() => Playing = false;

        internal void Advance()
        {
            if (!Playing) return;
            Playing = false;
            Finished?.Invoke();
        }
    }
}
