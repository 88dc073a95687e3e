using Godot;

namespace Crazy2026.Domain.Desktop;

/// <summary>
/// Content hosted in a desktop window, with its open and close hooks.
/// </summary>
public interface ISoftwareView
{
    /// <summary>
    /// Root <see cref="Control"/> of the software view.
    /// </summary>
    Control Root { get; }

    /// <summary>Called once when this view's window has been opened.</summary>
    void OnWindowOpened();

    /// <summary>Called when this view's window is closed.</summary>
    void OnWindowClosed();
}
