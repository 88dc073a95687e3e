using System;
using System.Collections.Generic;
using System.Linq;
using Crazy2026.Example;
using Crazy2026.Scenes;
using Crazy2026.Scenes.Desktop;
using Godot;

// GameServices.Instance is one for the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Crazy2026.Tests;

/// <summary>
/// The game as the example starts it, driven as a player would: the stand-in's input on the nodes
/// the scenes hold, and frames advanced by the test.
/// </summary>
public abstract class GameTest
{
    private SceneTree _tree;

    // Started inside the test method, so that the game's awaits resume on the tree's main loop.
    protected SceneTree Tree => _tree ??= Game.Start();

    protected GameServices Services => Tree.Root.GetNode<GameServices>("DesktopRoot/GameServices");

    protected Control Windows => Tree.Root.GetNode<Control>("DesktopRoot/DesktopCanvas/Windows");

    protected IEnumerable<T> Nodes<T>() => All(Tree.Root).OfType<T>();

    protected string[] Notifications => Nodes<NotificationNode>().Select(n => n.GetNode<Label>("Title").Text).ToArray();

    protected void Frames(double seconds, int count = 1)
    {
        for (int i = 0; i < count; i++) Tree.Frame(seconds);
    }

    /// <summary>Frames in real time until the condition holds: the game's Task.Delay runs on real time.</summary>
    protected void WaitUntil(Func<bool> condition, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition() && DateTime.UtcNow < end) Terminal.Wait(Tree, 0.05);
    }

    protected DesktopWindow Open(string software)
    {
        var icon = Nodes<DesktopIcon>().Single(i => i.GetNode<RichTextLabel>("Title").Text == software);
        Terminal.Press(icon.GetNode<TextureButton>("Button"));
        return Window(software);
    }

    protected DesktopWindow Window(string title) =>
        Windows.GetChildren().OfType<DesktopWindow>().SingleOrDefault(w => w.GetNode<Label>("WindowDrag/Title").Text == title);

    protected static Control View(DesktopWindow window) => window.View.Root;

    protected void Close(DesktopWindow window)
    {
        Terminal.Press(window.GetNode<Button>("WindowDrag/CloseButton"));
        Frames(0.02);
    }

    protected AcceptDialog ClickBlank(RichTextLabel report, string blankId)
    {
        Terminal.Click(report, blankId);
        return Tree.Root.GetChildren().OfType<AcceptDialog>().Last();
    }

    protected void FillBlank(RichTextLabel report, string blankId, string answer)
    {
        var dialog = ClickBlank(report, blankId);
        Terminal.Type(dialog.GetChildren().OfType<LineEdit>().Single(), answer);
        Terminal.Ok(dialog);
        Frames(0.02);
    }

    private static IEnumerable<Node> All(Node node) => node.GetChildren().SelectMany(All).Prepend(node);
}
