using Godot;

namespace Crazy2026.Scenes;

/// <summary>
/// One alert of NotificationService's stack: shows its title, then after its duration fades out and
/// frees itself, which raises TreeExited so the service restacks the others.
/// </summary>
public partial class NotificationNode : Control
{
    private const float FadeDuration = 0.25f;
    private const float MoveDuration = 0.2f;

    [Export] private Label _titleLabel;

    private float _duration;
    private Tween _moveTween;

    public bool IsClosing { get; private set; }

    /// <summary>
    /// Runs before the node enters the tree; the close timer starts in _Ready.
    /// </summary>
    public void Setup(string title, float duration)
    {
        _titleLabel.Text = title;
        _duration = duration;
    }

    public override void _Ready()
    {
        GetTree().CreateTimer(_duration).Timeout += Close;
    }

    public void MoveToTarget(Vector2 target)
    {
        _moveTween?.Kill();
        _moveTween = CreateTween();
        _moveTween.TweenProperty(this, "position", target, MoveDuration);
    }

    private void Close()
    {
        IsClosing = true;
        var tween = CreateTween();
        tween.TweenProperty(this, "modulate:a", 0.0f, FadeDuration);
        tween.TweenCallback(Callable.From(QueueFree));
    }
}
