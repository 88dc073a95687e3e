/*
 * Turns input on the title bar into signals. A left-button press emits DragStarted. Mouse motion
 * while the button is held emits DragDelta with the global mouse movement since the last event.
 * The close button emits CloseRequested.
 */
using Godot;

namespace Crazy2026.Scenes.Desktop;

public partial class WindowDrag : Control
{
    [Export] private Button? _dragButton;
    [Export] private Button? _closeButton;
    [Export] private Label? _titleLabel;

    bool _isDragging;
    Vector2 _lastMousePosition;

    [Signal] public delegate void DragStartedEventHandler();
    [Signal] public delegate void DragDeltaEventHandler(Vector2 delta);
    [Signal] public delegate void CloseRequestedEventHandler();

    public override void _Ready()
    {
        _dragButton!.GuiInput += OnDragButtonInput;
        _closeButton!.Pressed += () => EmitSignal(SignalName.CloseRequested);
    }

    public void SetTitle(string title)
    {
        _titleLabel!.Text = title;
    }

    public void OnDragButtonInput(InputEvent @event)
    {
        switch (@event)
        {
            case InputEventMouseButton { ButtonIndex: MouseButton.Left } eventButton:
                _isDragging = eventButton.Pressed;
                // The position is reset on both press and release, so the first motion after a
                // press is measured from the press point.
                _lastMousePosition = GetGlobalMousePosition();
                if (eventButton.Pressed)
                {
                    EmitSignal(SignalName.DragStarted);
                }
                break;
            // Motion events are ignored unless a left press has set the dragging flag and no
            // release has cleared it.
            case InputEventMouseMotion when _isDragging:
            {
                var currentMousePosition = GetGlobalMousePosition();
                var mouseDelta = currentMousePosition - _lastMousePosition;
                // Moving from (100,50) to (112,47) emits (12,-3). Storing the new position means
                // the emitted deltas add up to the total movement.
                _lastMousePosition = currentMousePosition;
                EmitSignal(SignalName.DragDelta, mouseDelta);
                break;
            }
        }
    }
}
