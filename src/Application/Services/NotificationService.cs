/*
 * Shows toast notifications on a desktop canvas as instances of a packed scene and plays a sound
 * for each one. Live toasts are stacked upward from the bottom-right corner. A new toast joins the
 * stack one process frame after it is added to the tree. When a toast leaves the tree it is
 * removed from the stack and the rest are moved again.
 */
using Crazy2026.Scenes;
using Godot;
using System.Collections.Generic;

namespace Crazy2026.Application.Services;

public class NotificationService
{
    private const string ScenePath = "res://Scenes/NotificationNode.tscn";
    private const string SoundPath = "res://Assets/Audio/SFX/notification.mp3";

    private readonly PackedScene _notificationScene;
    private readonly AudioStream _notificationSound;
    private readonly Control _desktopCanvas;

    private const float MarginRight = 20f;
    private const float MarginBottom = 20f;
    private const float VerticalGap = 4f;

    /// <summary>
    /// Ordered oldest first; RepositionNotifications walks it from the end, so the newest toast
    /// sits lowest.
    /// </summary>
    private readonly List<NotificationNode> _activeNotifications = [];

    public NotificationService(Control desktopCanvas)
    {
        _desktopCanvas = desktopCanvas;
        _notificationScene = GD.Load<PackedScene>(ScenePath);
        _notificationSound = GD.Load<AudioStream>(SoundPath);
    }

    public async void ShowNotification(string title, float duration = 4f)
    {
        // If either the scene or the canvas failed to load, the call does nothing and plays no
        // sound.
        if (_notificationScene == null || _desktopCanvas == null) return;

        var notifInstance = _notificationScene.Instantiate<NotificationNode>();
        notifInstance.Setup(title, duration);

        _desktopCanvas.AddChild(notifInstance);
        PlayNotificationSound();

        // List.Remove on an item that was never added is harmless, so a toast that leaves before
        // its frame wait ends is handled as well.
        notifInstance.TreeExited += () =>
        {
            _activeNotifications.Remove(notifInstance);
            RepositionNotifications();
        };

        // Joining the stack waits one process frame, and the validity check after it skips a toast
        // that was freed during that frame.
        await _desktopCanvas.ToSignal(_desktopCanvas.GetTree(), SceneTree.SignalName.ProcessFrame);

        if (!GodotObject.IsInstanceValid(notifInstance)) return;

        _activeNotifications.Add(notifInstance);
        RepositionNotifications();
    }

    private void PlayNotificationSound()
    {
        if (_notificationSound == null) return;

        // Each sound gets its own player routed to the SFX bus, so overlapping notifications each
        // play in full, and each player frees itself when it finishes.
        var player = new AudioStreamPlayer { Stream = _notificationSound, Bus = "SFX" };
        _desktopCanvas.AddChild(player);
        player.Finished += player.QueueFree;
        player.Play();
    }

    private void RepositionNotifications()
    {
        Vector2 viewportSize = _desktopCanvas.GetViewportRect().Size;
        float bottomY = viewportSize.Y - MarginBottom;

        // With a 1920x1080 viewport and two 300x60 toasts, the newest goes to (1600, 1000) and the
        // older one to (1600, 936); toasts that are closing or freed are skipped and leave no gap.
        for (int i = _activeNotifications.Count - 1; i >= 0; i--)
        {
            var notification = _activeNotifications[i];
            if (!GodotObject.IsInstanceValid(notification) || notification.IsClosing) continue;

            bottomY -= notification.Size.Y;
            float x = viewportSize.X - notification.Size.X - MarginRight;
            notification.MoveToTarget(new Vector2(x, bottomY));

            bottomY -= VerticalGap;
        }
    }
}
