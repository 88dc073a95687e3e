// Stand-in of GodotSharp's SceneTree and main loop: a frame draws nothing; it runs the game's async
// continuations, raises process_frame, advances timers, tweens and sounds, then frees the
// queued nodes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Godot
{
    public class SceneTree : GodotObject
    {
        private static readonly List<Node> FreeQueue = [];

        private readonly MainLoopContext _context = new();
        private readonly List<SceneTreeTimer> _timers = [];
        private readonly List<Tween> _tweens = [];

        /// <summary>
        /// The engine's part: a root Window of the size project.godot sets, and the main loop's
        /// SynchronizationContext installed on this thread.
        /// </summary>
        public SceneTree()
        {
            var settings = ResourceLoader.ProjectSettings();
            Root = new Window
            {
                Name = "root",
                Size = new Vector2I(int.Parse(settings.GetValueOrDefault("display/window/size/viewport_width", "1152")),
                    int.Parse(settings.GetValueOrDefault("display/window/size/viewport_height", "648"))),
            };
            Root.Enter(this);
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        public class SignalName
        {
            public static readonly StringName ProcessFrame = "process_frame";
        }

        public Window Root { get; }

        /// <summary>
        /// The three flags are ignored in this stub, so the timer counts down on every Frame call
        /// whatever their values. In Godot they decide whether it runs while the tree is paused, in
        /// the physics step and under Engine.TimeScale.
        /// </summary>
        public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
        {
            var timer = new SceneTreeTimer { TimeLeft = timeSec };
            _timers.Add(timer);
            return timer;
        }

        /// <summary>One frame of the main loop, <paramref name="delta"/> seconds long.</summary>
        public void Frame(double delta)
        {
            _context.RunPosted();
            EmitSignal(SignalName.ProcessFrame);

            foreach (var timer in _timers.ToList())
            {
                timer.TimeLeft -= delta;
                if (timer.TimeLeft > 0) continue;
                _timers.Remove(timer);
                timer.EmitSignal(nameof(SceneTreeTimer.Timeout));
            }

            foreach (var node in Root.SelfAndDescendants().ToList())
            {
                if (node is Timer timer) timer.Advance(delta);
                else if (node is AudioStreamPlayer player) player.Advance();
            }

            foreach (var tween in _tweens.ToList())
            {
                if (!tween.Advance(delta)) _tweens.Remove(tween);
            }

            foreach (var node in FreeQueue.ToList())
            {
                FreeQueue.Remove(node);
                if (!IsInstanceValid(node)) continue;
                node.GetParent()?.RemoveChild(node);
                node.Free();
            }
        }

        internal static void QueueFree(Node node)
        {
            if (!FreeQueue.Contains(node)) FreeQueue.Add(node);
        }

        internal void AddTween(Tween tween) => _tweens.Add(tween);

        /// <summary>As in Godot, the game's awaits resume on the main loop: in the next frame.</summary>
        private sealed class MainLoopContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _posted = new();

            public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

            internal void RunPosted()
            {
                for (int count = _posted.Count; count > 0 && _posted.TryDequeue(out var post); count--)
                    post.Item1(post.Item2);
            }
        }
    }

    public class SceneTreeTimer : RefCounted
    {
        public event Action Timeout;

        internal double TimeLeft { get; set; }
    }

    public class Tweener : RefCounted
    {
        internal double Duration { get; init; }
        internal Action Finish { get; init; }
    }

    public class PropertyTweener : Tweener;

    public class CallbackTweener : Tweener;

    /// <summary>Runs its steps in order; a property step sets its final value once its duration has run.</summary>
    public class Tween : RefCounted
    {
        public enum TransitionType { Sine }

        public enum EaseType { InOut }

        private readonly Node _boundNode;
        private readonly Queue<Tweener> _steps = new();
        private double _elapsed;
        private bool _killed;

        internal Tween(Node boundNode)
        {
            _boundNode = boundNode;
            boundNode.GetTree().AddTween(this);
        }

        /// <summary>
        /// SetTrans and SetEase change nothing here, unlike in Godot, where they pick the easing
        /// curve of the property steps.
        /// </summary>
        public Tween SetTrans(TransitionType trans) => this;

        public Tween SetEase(EaseType ease) => this;

        public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration)
        {
            // The property jumps to its final value only once the step's duration has run, unlike
            // Godot, which interpolates it every frame.
            var step = new PropertyTweener { Duration = duration, Finish = () => @object.Set((string)property, finalVal) };
            _steps.Enqueue(step);
            return step;
        }

        public CallbackTweener TweenCallback(Callable callback)
        {
            var step = new CallbackTweener { Finish = callback.Call };
            _steps.Enqueue(step);
            return step;
        }

        public void Kill() => _killed = true;

        /// <summary>False once the tween is done, killed, or its node freed.</summary>
        internal bool Advance(double delta)
        {
            _elapsed += delta;
            while (!_killed && IsInstanceValid(_boundNode) && _steps.Count > 0 && _steps.Peek().Duration <= _elapsed)
            {
                var step = _steps.Dequeue();
                _elapsed -= step.Duration;
                step.Finish();
            }

            return !_killed && IsInstanceValid(_boundNode) && _steps.Count > 0;
        }
    }
}
