/*
 * Plays the example game as a player would, one xUnit fact per job: each fact starts the tree
 * through GameTest's lazy Tree, acts on the scenes' nodes with the Terminal helpers, and checks
 * node texts, positions and the game services' state. Frames gives the tree fixed steps, which is
 * enough for its timers, tweens and queued frees. WaitUntil runs frames in real time for the
 * robot, since the game's Task.Delay counts the clock. A continuation posted during one frame runs
 * only when the next frame begins, which is why many checks come after two frames.
 */
using System.Linq;
using Crazy2026.Application.Software.Browser;
using Crazy2026.Domain.Enums;
using Crazy2026.Scenes;
using Crazy2026.Scenes.Desktop;
using Godot;

namespace Crazy2026.Tests;

/// <summary>One test a job of the game, through the scenes as the example joins them.</summary>
public class JobTests : GameTest
{
    [Fact]
    public void Start_ShowsAnIconPerSoftwareTheClockTheTutorialAndLoadsTheFirstMystery()
    {
        // Nodes walks the tree in order, so the icons must follow the registry's order as well as
        // its names.
        var icons = Nodes<DesktopIcon>().Select(i => i.GetNode<RichTextLabel>("Title").Text);
        Assert.Equal(Services.SoftwareRegistry.GetAll().Select(s => s.DisplayName), icons);
        Assert.Equal(5, icons.Count());

        var clock = Nodes<DigitalClock>().Single();
        // The colon is wrapped in a BBCode colour: plain white at the start, then, after one
        // second of frames, the same white with a 00 alpha while the digits stay.
        Assert.Matches(@"^\d\d\[color=#FFFFFF\]:\[/color\]\d\d$", clock.Text);
        Frames(1.0);
        Assert.Matches(@"^\d\d\[color=#FFFFFF00\]:\[/color\]\d\d$", clock.Text);

        Assert.Contains("Installez-vous, Inspecteur. On vient de vous configurer cet accès au terminal.", Terminal.Render(Tree));
        Assert.Equal("disparition", Services.Mysteries.CurrentMystery.Id);
    }

    [Fact]
    public void DesktopWindows_OpenOncePerSoftwareCascadeCloseAndDragOnScreen()
    {
        var browser = Open("Article Browser");
        // Windows cascade by 32 pixels each way, from (240, 60) to (272, 92), and the newest
        // becomes the last child, drawn on top.
        Assert.Equal(new Vector2(240, 60), browser.Position);
        var report = Open("Report Desk");
        Assert.Equal(new Vector2(272, 92), report.Position);
        Assert.Same(report, Windows.GetChildren().Last());

        // Opening an already open software returns its window and raises it to the last child
        // instead of adding a second one.
        Assert.Same(browser, Open("Article Browser"));
        Assert.Equal(2, Windows.GetChildCount());
        Assert.Same(browser, Windows.GetChildren().Last());

        var dragButton = browser.GetNode<Button>("WindowDrag/DragButton");
        Terminal.Drag(dragButton, new Vector2(100, 50));
        Assert.Equal(new Vector2(340, 110), browser.Position);
        // The first drag moved the window by the mouse delta, (240, 60) + (100, 50) = (340, 110);
        // this one goes far off screen and is clamped to x 1170 and y 0.
        Terminal.Drag(dragButton, new Vector2(5000, -500));
        Assert.Equal(new Vector2(1170, 0), browser.Position);

        Close(browser);
        // Close adds a 0.02 s frame after the press, the step in which the tree frees queued
        // nodes, so the window is no longer valid.
        Assert.False(GodotObject.IsInstanceValid(browser));
        Assert.False(Services.Desktop.IsWindowOpen(SoftwareId.ArticleBrowser));
        Assert.NotNull(Open("Article Browser"));
    }

    [Fact]
    public void ArticleBrowser_FollowsLinksGoesBackAndShowsImages()
    {
        var view = View(Open("Article Browser"));
        var title = view.GetNode<Label>("Title");
        var body = view.GetNode<RichTextLabel>("Body");
        var back = view.GetNode<MarginContainer>("BackMargin");
        Assert.Equal("Bienvenue, Inspecteur", title.Text);
        Assert.False(back.Visible);

        Terminal.Click(body, "article://foret_valmorne");
        Assert.Equal("Forêt de Valmorne", title.Text);
        Assert.True(back.Visible);
        // An unknown article and text that is not a link both leave the page as it was.
        Terminal.Click(body, "article://inconnu");
        Terminal.Click(body, "pas un lien");
        Assert.Equal("Forêt de Valmorne", title.Text);

        Terminal.Press(back.GetNode<Button>("BackButton"));
        Assert.Equal("Bienvenue, Inspecteur", title.Text);
        Assert.False(back.Visible);

        // An image link opens its own Image Viewer window, and closing that window clears the
        // current image.
        Terminal.Click(body, "image://carte_valmorne");
        var viewer = Window("Image Viewer");
        Assert.Equal("Carte de la forêt de Valmorne", View(viewer).GetNode<Label>("Title").Text);
        Assert.Equal("res://Assets/blank.png", View(viewer).GetNode<TextureRect>("Image").Texture.ResourcePath);
        Close(viewer);
        Assert.Null(Services.Images.CurrentImage);
    }

    [Fact]
    public void Search_FindsArticlesIgnoringAccentsAndCaseAndOpensThem()
    {
        var view = View(Open("Search"));
        var bar = view.GetNode<LineEdit>("SearchBar");
        var results = view.GetNode<RichTextLabel>("Results");
        string prompt = results.Text;
        Assert.Contains("Entrez un mot-clé", prompt);

        // A capitalised query without its accent still finds the accented forest article, listed
        // as a link over a grey excerpt that ends in an ellipsis.
        Terminal.Type(bar, "FORET");
        Assert.Contains("[url=article://foret_valmorne]Forêt de Valmorne[/url]", results.Text);
        Assert.Contains("[color=grey]Bienvenue dans les archives de la gendarmerie de Valmorne.\n\nLe 12 octobre, Élise...[/color]", results.Text);
        Assert.DoesNotContain("article://cheat", results.Text);
        Assert.DoesNotContain("article://garage_fabre", results.Text);

        // The text is set directly and sent with the button: a query of only spaces brings back
        // the first prompt unchanged.
        bar.Text = "  ";
        Terminal.Press(view.GetNode<Button>("SearchButton"));
        Assert.Equal(prompt, results.Text);
        Terminal.Type(bar, "licorne");
        Assert.Contains("Aucun résultat trouvé pour : \"licorne\"", results.Text);

        Terminal.Type(bar, "garagiste");
        Terminal.Click(results, "article://garage_fabre");
        Assert.Equal("Le garage Fabre", View(Window("Article Browser")).GetNode<Label>("Title").Text);
    }

    [Fact]
    public void ReportDesk_FillsBlanksMarksWrongOnesAndMovesThroughTheCase()
    {
        var view = View(Open("Report Desk"));
        var report = view.GetNode<RichTextLabel>("Report");
        var send = view.GetNode<Button>("SubmitButton");
        Assert.Contains("Victime : [url=name][color=#a6a6a6]_____________[/color][/url]", report.Text);

        var dialog = ClickBlank(report, "place");
        Assert.True(dialog.Visible);
        // The edit allows exactly as many characters as the answer has, 8 for this blank.
        Assert.Equal("lac Noir".Length, dialog.GetChildren().OfType<LineEdit>().Single().MaxLength);
        // Type also submits the text, yet after Cancel the stored answer is still empty.
        Terminal.Type(dialog.GetChildren().OfType<LineEdit>().Single(), "forêt");
        Terminal.Cancel(dialog);
        Assert.Equal("", Services.Mysteries.GetAnswer("place"));

        FillBlank(report, "name", "ELISE VANTIER");
        Assert.Contains("[url=name][color=#a6a6a6]ELISE VANTIER[/color]", report.Text);
        // The name, typed in capitals and without its accent, is not marked after this failed
        // send; only the still empty place blank turns red.
        Terminal.Press(send);
        Assert.Contains("Rapport incorrect, vérifiez vos réponses et réessayez!", Notifications);
        Assert.Contains("[url=place][color=#d94040]________", report.Text);
        Assert.Contains("[url=name][color=#a6a6a6]", report.Text);
        // Filling the place in lower case clears the red mark before any new send.
        FillBlank(report, "place", "lac noir");
        Assert.DoesNotContain("#d94040", report.Text);

        Terminal.Press(send);
        Assert.Equal("temoin", Services.Mysteries.CurrentMystery.Id);
        Assert.Contains("Rapport envoyé avec succès. Préparez le prochain rapport.", Notifications);
        Assert.Contains("Témoin : [url=witness]", report.Text);
        FillBlank(report, "witness", "Marc Delorme");
        FillBlank(report, "color", "rouge");
        Terminal.Press(send);
        Assert.Contains("Vous y êtes presque, clôturez l'affaire avec ce rapport final.", Notifications);

        FillBlank(report, "suspect", "Paul Fabre");
        int completed = 0, ended = 0;
        Services.Mysteries.MysteryCompleted += () => completed++;
        Services.Mysteries.CaseEnded += () => ended++;
        // Sending the final report twice raises MysteryCompleted and CaseEnded once each, and the
        // last mystery stays current.
        Terminal.Press(send);
        Terminal.Press(send);
        Assert.Equal((1, 1), (completed, ended));
        Assert.Equal("coupable", Services.Mysteries.CurrentMystery.Id);
    }

    [Fact]
    public void RobotAssistant_GreetsExplainsHintsThenOpensTheIndex()
    {
        var window = Open("Robot Assistant");
        var view = View(window);
        var howToPlay = view.GetNode<Button>("HowToPlayButton");
        var task = view.GetNode<Button>("TaskButton");
        string[] Chat() => view.GetNode<VBoxContainer>("Scroll/ChatLog").GetChildren()
            .Select(b => b.GetNode<RichTextLabel>("MarginContainer/Label").Text).ToArray();
        Assert.Equal(["Salut, je suis là pour t'aider ! (soi-disant)"], Chat());

        Terminal.Press(howToPlay);
        Assert.Equal("Quelles sont les règles du jeu ?", Chat().Last());
        // While the answer is pending, both buttons are disabled and the thinking label shows.
        Assert.True(howToPlay.Disabled && task.Disabled && view.GetNode<Label>("Thinking").Visible);
        // The reply waits on real time, so WaitUntil runs real frames, for up to 10 seconds, until
        // it arrives.
        WaitUntil(() => !howToPlay.Disabled);
        Assert.StartsWith("Lis les articles et suis les liens bleus.", Chat().Last());
        Assert.False(howToPlay.Disabled || task.Disabled);

        Terminal.Press(task);
        WaitUntil(() => !task.Disabled);
        Assert.Contains(Chat(), line => line.Contains("un index des pages semble disponible"));
        Assert.Null(Window("Article Browser"));
        // The first task press only hints at the index; this second press opens it.
        Terminal.Press(task);
        WaitUntil(() => Window("Article Browser") is not null);
        Assert.Equal("Index des pages", View(Window("Article Browser")).GetNode<Label>("Title").Text);

        Close(window);
        // With the robot's window closed, a new answer is announced as a notification, and it is
        // the only one on screen.
        Services.Robot.RequestHowToPlay();
        Assert.Equal(["L'Assistant IA a généré une nouvelle réponse."], Notifications);
    }

    [Fact]
    public void Notifications_StackAtTheBottomRightCloseAfterTheirDurationAndPlayTheSound()
    {
        Services.Notifications.ShowNotification("Ancienne", 5f);
        Assert.Contains(Nodes<AudioStreamPlayer>(), p => p.Playing && p.Stream.ResourcePath == "res://Assets/Audio/SFX/notification.mp3");
        Services.Notifications.ShowNotification("Récente", 1f);
        NotificationNode Note(string title) => Nodes<NotificationNode>().SingleOrDefault(n => n.GetNode<Label>("Title").Text == title);

        Frames(0.25);
        // After 0.25 s, the newest note holds the bottom slot at y 1000 and the older one sits 64
        // pixels above it.
        Assert.Equal(new Vector2(1500, 1000), Note("Récente").Position);
        Assert.Equal(new Vector2(1500, 936), Note("Ancienne").Position);

        // Three more 0.5 s frames make 1.75 s in all. That is past the newer note's 1 s, so it is
        // gone. It is short of the older note's 5 s, so that note stays and drops to the bottom
        // slot.
        Frames(0.5, 3);
        Assert.Null(Note("Récente"));
        Assert.Equal(new Vector2(1500, 1000), Note("Ancienne").Position);
    }

    [Fact]
    public void Tutorial_WaitsOnNarrationThenOnEachObjectiveThenStartsTheRobot()
    {
        var tutorial = Nodes<TutorialNode>().Single();
        Frames(0.3, 2);
        Assert.StartsWith("Installez-vous", tutorial.Text);
        Frames(5);
        Assert.StartsWith("Installez-vous", tutorial.Text);
        // At 5.6 s the opening line still shows; two 1 s frames later, at 7.6 s, the next line has
        // replaced it.
        Frames(1, 2);
        Assert.StartsWith("Le dossier", tutorial.Text);
        Frames(6, 2);
        Assert.StartsWith("Ouvrez l'application [b]Article Browser[/b]", tutorial.Text);

        Frames(6);
        // Opening another software, 25.6 s in, leaves the objective of opening the Article Browser
        // unmet.
        Open("Search");
        Frames(0.3, 2);
        Assert.StartsWith("Ouvrez l'application [b]Article Browser[/b]", tutorial.Text);
        // Opening the browser and following the forest link meets the objective.
        Terminal.Click(View(Open("Article Browser")).GetNode<RichTextLabel>("Body"), "article://foret_valmorne");
        Frames(0.3, 2);
        Assert.StartsWith("Chaque fait avéré", tutorial.Text);

        var report = View(Open("Report Desk")).GetNode<RichTextLabel>("Report");
        FillBlank(report, "name", "Élise Vantier");
        Frames(0.3, 2);
        // A correct name blank advances the tutorial, and the robot has not spoken yet.
        Assert.StartsWith("La saisie est correcte.", tutorial.Text);
        Assert.Empty(Services.Robot.ChatHistory);

        FillBlank(report, "place", "lac Noir");
        Terminal.Press(View(Window("Report Desk")).GetNode<Button>("SubmitButton"));
        Frames(0.3);
        // Sending the correct report hides the tutorial and gives the robot its first chat
        // message.
        Assert.False(tutorial.Visible);
        Assert.Single(Services.Robot.ChatHistory);
    }
}
