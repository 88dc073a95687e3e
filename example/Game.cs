using Crazy2026.Application.Software.Browser;
using Crazy2026.Application.Software.ImageViewer;
using Crazy2026.Application.Software.Report;
using Crazy2026.Application.Software.Robot;
using Crazy2026.Application.Software.Search;
using Crazy2026.Scenes;
using Crazy2026.Scenes.Desktop;
using Godot;

namespace Crazy2026.Example;

/// <summary>
/// The engine's part: builds, with Godot's own API, the scenes that the game's .tscn files would hold,
/// each under the res:// path that the code or the data names, then adds the main scene to a new tree.
/// </summary>
public static class Game
{
    public static SceneTree Start()
    {
        var tree = new SceneTree();
        // TakeOverPath gives the packed scene this path, so a later load of the path returns this
        // scene and reads no file.
        Pack(DesktopWindowScene()).TakeOverPath("res://Scenes/Desktop/DesktopWindow.tscn");
        Pack(NotificationScene()).TakeOverPath("res://Scenes/NotificationNode.tscn");
        Pack(BrowserScene()).TakeOverPath("res://Application/Software/Browser/BrowserView.tscn");
        Pack(SearchScene()).TakeOverPath("res://Application/Software/Search/SearchView.tscn");
        Pack(ImageViewerScene()).TakeOverPath("res://Application/Software/ImageViewer/ImageViewerView.tscn");
        Pack(ReportScene()).TakeOverPath("res://Application/Software/Report/ReportView.tscn");
        Pack(RobotScene()).TakeOverPath("res://Application/Software/Robot/RobotView.tscn");
        // Adding to Root runs _EnterTree on every node of the main scene, then _Ready from the
        // leaves up, children in order. GameServices is the first child of the root, so it is
        // ready before the canvas and the nodes under it.
        tree.Root.AddChild(MainScene());
        return tree;
    }

    /// <summary>GameServices first, so that it is ready before the nodes that use it.</summary>
    private static Node MainScene()
    {
        var root = new DesktopRoot { Name = "DesktopRoot" };
        var services = Add(root, new GameServices { Name = "GameServices" });
        var canvas = Add(root, new Control { Name = "DesktopCanvas" });
        // The icon scene goes straight into the exported desktopIconScene field as a PackedScene
        // value; it is not registered under a path.
        Add(canvas, new DesktopIconsPopulator { Name = "Icons" }).Set("desktopIconScene", Pack(DesktopIconScene()));
        var clock = Add(canvas, new DigitalClock { Name = "Clock" });
        // The timer is a child of the clock and, with Autostart set, starts by itself once it is
        // ready.
        clock.Set("_clockTimer", Add(clock, new Timer { Name = "ClockTimer", Autostart = true }));
        var windows = Add(canvas, new Control { Name = "Windows" });
        // Tutorial is added after Windows, so it is the last child of the canvas and draws over
        // the windows.
        Add(canvas, new TutorialNode { Name = "Tutorial" });
        // These two exported fields give GameServices the Windows container and the canvas, which
        // its _Ready hands to the desktop and notification services.
        services.Set("_windowsContainer", windows);
        services.Set("_desktopCanvas", canvas);
        return root;
    }

    private static Node DesktopIconScene()
    {
        var icon = new DesktopIcon { Name = "DesktopIcon" };
        icon.Set("_button", Add(icon, new TextureButton { Name = "Button" }));
        icon.Set("_titleLabel", Add(icon, new RichTextLabel { Name = "Title" }));
        return icon;
    }

    private static Node DesktopWindowScene()
    {
        var window = new DesktopWindow { Name = "DesktopWindow", Size = new Vector2(750, 500) };
        var drag = Add(window, new WindowDrag { Name = "WindowDrag" });
        // WindowDrag holds references to its own three children, and the window holds WindowDrag
        // and the content area, so each level points only into its own subtree.
        drag.Set("_dragButton", Add(drag, new Button { Name = "DragButton", Text = "::" }));
        drag.Set("_titleLabel", Add(drag, new Label { Name = "Title" }));
        drag.Set("_closeButton", Add(drag, new Button { Name = "CloseButton", Text = "X" }));
        window.Set("_windowDrag", drag);
        window.Set("_contentContainer", Add(window, new Control { Name = "Content" }));
        return window;
    }

    private static Node NotificationScene()
    {
        var notification = new NotificationNode { Name = "NotificationNode", Size = new Vector2(400, 60) };
        notification.Set("_titleLabel", Add(notification, new Label { Name = "Title" }));
        return notification;
    }

    private static Node BrowserScene()
    {
        var view = new BrowserView { Name = "BrowserView" };
        view.Set("_titleLabel", Add(view, new Label { Name = "Title" }));
        var backMargin = Add(view, new MarginContainer { Name = "BackMargin" });
        // The back button is a grandchild of the view, under BackMargin; the exported field
        // reaches it there all the same.
        view.Set("_backButton", Add(backMargin, new Button { Name = "BackButton", Text = "Retour" }));
        view.Set("_bodyLabel", Add(view, new RichTextLabel { Name = "Body" }));
        return view;
    }

    private static Node SearchScene()
    {
        var view = new SearchView { Name = "SearchView" };
        view.Set("_searchBar", Add(view, new LineEdit { Name = "SearchBar", PlaceholderText = "Rechercher..." }));
        view.Set("_searchButton", Add(view, new Button { Name = "SearchButton", Text = "Rechercher" }));
        view.Set("_resultsDisplay", Add(view, new RichTextLabel { Name = "Results" }));
        return view;
    }

    private static Node ImageViewerScene()
    {
        var view = new ImageViewerView { Name = "ImageViewerView" };
        view.Set("_titleLabel", Add(view, new Label { Name = "Title" }));
        view.Set("_imageDisplay", Add(view, new TextureRect { Name = "Image" }));
        return view;
    }

    private static Node ReportScene()
    {
        var view = new ReportView { Name = "ReportView" };
        view.Set("_reportText", Add(view, new RichTextLabel { Name = "Report" }));
        view.Set("_submitButton", Add(view, new Button { Name = "SubmitButton", Text = "ENVOYER" }));
        return view;
    }

    /// <summary>The bubble templates sit under a hidden parent: only their copies in the chat log show.</summary>
    private static Node RobotScene()
    {
        var view = new RobotView { Name = "RobotView" };
        var templates = Add(view, new Control { Name = "Templates", Visible = false });
        // The receive template sits at (0, 0) and the send template at (200, 0), which puts the
        // send bubble 200 pixels to the right.
        view.Set("_receiveTemplate", Add(templates, Bubble("ReceiveBubble", new Vector2(0, 0))));
        view.Set("_sendTemplate", Add(templates, Bubble("SendBubble", new Vector2(200, 0))));
        var scroll = Add(view, new ScrollContainer { Name = "Scroll" });
        view.Set("_scrollContainer", scroll);
        view.Set("_chatLog", Add(scroll, new VBoxContainer { Name = "ChatLog" }));
        view.Set("_thinkingIndicator", Add(view, new Label { Name = "Thinking", Text = "L'assistant réfléchit..." }));
        view.Set("_howToPlayButton", Add(view, new Button { Name = "HowToPlayButton", Text = "Comment jouer ?" }));
        view.Set("_taskButton", Add(view, new Button { Name = "TaskButton", Text = "Une tâche ?" }));
        return view;
    }

    /// <summary>
    /// Builds an outer MarginContainer that holds a second one named MarginContainer, which in turn
    /// holds a RichTextLabel named Label. The label is therefore at MarginContainer/Label from the
    /// bubble.
    /// </summary>
    private static MarginContainer Bubble(string name, Vector2 position)
    {
        var bubble = new MarginContainer { Name = name, Position = position };
        Add(Add(bubble, new MarginContainer { Name = "MarginContainer" }), new RichTextLabel { Name = "Label" });
        return bubble;
    }

    /// <summary>
    /// Wraps a finished node tree in a PackedScene, the form that a .tscn file loads into.
    /// </summary>
    private static PackedScene Pack(Node root)
    {
        var scene = new PackedScene();
        scene.Pack(root);
        return scene;
    }

    /// <summary>
    /// Attaches child and returns it with the type it was passed as, so one expression can add a
    /// node and also keep or wire it. Attaching to a parent that is not in a tree yet runs none of
    /// the child's callbacks.
    /// </summary>
    private static T Add<T>(Node parent, T child) where T : Node
    {
        parent.AddChild(child);
        return child;
    }
}
