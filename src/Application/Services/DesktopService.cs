/*
 * Opens software windows inside a container control and keeps at most one window per software id,
 * so opening an open one only focuses it. Each new window comes from a packed scene and gets the
 * software's view, its title and a cascading position. It is recorded in a dictionary before it is
 * added to the container. Closing flows back through the window's own WindowClosed event: the
 * handler unsubscribes itself, tells the view, drops the dictionary entry and then raises the
 * service's WindowClosed.
 */
using Crazy2026.Domain.Desktop;
using Crazy2026.Domain.Enums;
using Crazy2026.Infrastructure.Resources;
using Crazy2026.Scenes.Desktop;
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Crazy2026.Application.Services;

public class DesktopService(Control windowsContainer)
{
    private const string ScenePath = "res://Scenes/Desktop/DesktopWindow.tscn";

    private readonly Control _windowsContainer = windowsContainer;
    /// <summary>
    /// Holds the open window for each software id; its count also sets the next cascade offset.
    /// </summary>
    private readonly Dictionary<SoftwareId, DesktopWindow> _openWindows = [];

    public event Action<DesktopWindow> WindowOpened;
    public event Action<DesktopWindow> WindowClosed;
    public event Action<DesktopWindow> WindowFocusChanged;

    public DesktopWindow OpenWindow(SoftwareResource software)
    {
        if (_openWindows.TryGetValue(software.Id, out var existingWindow))
        {
            FocusWindow(existingWindow);
            return existingWindow;
        }

        var scene = GD.Load<PackedScene>(ScenePath);
        DesktopWindow window = scene.Instantiate<DesktopWindow>();

        // Create the view before attaching the window to the tree.
        ISoftwareView view = software.CreateView();

        // With no view there is nothing to show, so the fresh instance is freed before it ever
        // enters the tree and callers receive null.
        if (view is null)
        {
            window.QueueFree();
            return null;
        }

        window.SetView(view);
        window.SetTitle(software.DisplayName);
        // The position is computed before the window is recorded, so it uses the count of already
        // open windows; the first window lands at (240, 60).
        window.Position = NextCascadePosition();
        _openWindows[software.Id] = window;
        _windowsContainer.AddChild(window);
        window.WindowClosed += OnWindowClosed;

        // The view is notified only after its window is in the container and listening for close.
        view.OnWindowOpened();
        WindowOpened?.Invoke(window);
        return window;
    }

    public void FocusWindow(DesktopWindow window)
    {
        window.BringToFront();
        WindowFocusChanged?.Invoke(window);
    }

    public bool IsWindowOpen(SoftwareId id) => _openWindows.ContainsKey(id);
    private void OnWindowClosed(DesktopWindow window)
    {
        window.WindowClosed -= OnWindowClosed;

        if (window.View is ISoftwareView view)
        {
            view.OnWindowClosed();
        }

        // The window is found by value with a linear scan, and the loop breaks right after
        // removing it because changing the dictionary while enumerating it would throw.
        foreach (var pair in _openWindows.Where(pair => pair.Value == window))
        {
            _openWindows.Remove(pair.Key);
            break;
        }

        WindowClosed?.Invoke(window);
    }

    private Vector2 NextCascadePosition()
    {
        // Reads as (count % 10) * 32: with 3 windows open the step is 96, giving (336, 156); at 10
        // windows it wraps back to 0.
        int step = _openWindows.Count % 10 * 32;
        return new Vector2(240 + step, 60 + step);
    }
}
