/*
 * A draggable, closable desktop window. In _Ready it subscribes to its title-bar drag component's
 * signals and re-raises them as its own focus and close signals. It also hosts a software view's
 * root node inside a content container. Each drag delta moves the window. Starting a drag moves
 * the window to the last child position among its siblings, so it draws on top.
 */
using Crazy2026.Domain.Desktop;
using Godot;

namespace Crazy2026.Scenes.Desktop;

public partial class DesktopWindow : Control
{
    [Export] private WindowDrag? _windowDrag;
    [Export] private Control? _contentContainer;

    [Signal] public delegate void WindowFocusedEventHandler(DesktopWindow window);
    [Signal] public delegate void WindowClosedEventHandler(DesktopWindow window);

    public ISoftwareView? View { get; private set; }

    public override void _Ready()
    {
        _windowDrag!.DragStarted += OnDragStarted;
        _windowDrag.DragDelta += OnDragDelta;
        _windowDrag.CloseRequested += RequestClose;
    }

    private void OnDragStarted()
    {
        EmitSignal(SignalName.WindowFocused, this);
        BringToFront();
    }

    private void OnDragDelta(Vector2 delta)
    {
        var newPos = GlobalPosition + delta;

        // Clamp within screen bounds
        var viewportSize = GetViewportRect().Size;
        // The left edge stays between 0 and the viewport width minus 750. On a 1920-wide viewport,
        // for example, X is kept within 0 to 1170.
        newPos.X = Mathf.Clamp(newPos.X, 0, viewportSize.X - 750);
        newPos.Y = Mathf.Clamp(newPos.Y, 0, viewportSize.Y - 40);

        GlobalPosition = newPos;
    }

    public void SetTitle(string title)
    {
        _windowDrag!.SetTitle(title);
    }

    public void SetView(ISoftwareView view)
    {
        View = view;
        _contentContainer?.AddChild(view.Root);
    }

    public void RequestClose()
    {
        EmitSignal(SignalName.WindowClosed, this);
        // The signal is emitted first, so listeners receive the window before QueueFree removes it
        // at the end of the frame.
        QueueFree();
    }

    public void BringToFront()
    {
        var parent = GetParent();
        parent?.MoveChild(this, parent.GetChildCount() - 1);
    }
}
