/*
 * Holds the game's four resource registries and its services behind a static Instance, which is
 * set on entering the tree and cleared on leaving only while it still points to this node. Its
 * _Ready fills each registry from its directory, keyed by each resource's Id. It then builds the
 * desktop and notification services on the two exported containers, and only after that
 * initializes the robot and loads the first mystery.
 */
using Crazy2026.Application.Services;
using Crazy2026.Domain.Abstractions;
using Crazy2026.Domain.Enums;
using Crazy2026.Infrastructure.Content;
using Crazy2026.Infrastructure.Godot;
using Crazy2026.Infrastructure.Resources;
using Godot;

namespace Crazy2026;

/// <summary>
/// The game's registries and services, reached by every node through Instance. It must come first
/// in the main scene, so that all of it is set up before the other nodes' _Ready.
/// </summary>
public partial class GameServices : Node
{
    /// <summary>
    /// The mystery id passed to LoadMystery once the mystery registry is filled.
    /// </summary>
    private const string FirstMysteryId = "disparition";

    [Export] private Control _windowsContainer;
    [Export] private Control _desktopCanvas;

    public static GameServices Instance { get; private set; }

    public IRepository<string, ArticleResource> ArticlesRegistry { get; } = new GenericRepository<string, ArticleResource>();
    public IRepository<string, ImageResource> ImageRegistry { get; } = new GenericRepository<string, ImageResource>();
    public IRepository<string, MysteryResource> MysteryRegistry { get; } = new GenericRepository<string, MysteryResource>();
    public IRepository<SoftwareId, SoftwareResource> SoftwareRegistry { get; } = new GenericRepository<SoftwareId, SoftwareResource>();

    public ArticleService Articles { get; } = new();
    public ImageService Images { get; } = new();
    public MysteryService Mysteries { get; } = new();
    public RobotService Robot { get; } = new();
    public DesktopService Desktop { get; private set; }
    public NotificationService Notifications { get; private set; }

    public override void _EnterTree()
    {
        Instance = this;
    }

    public override void _ExitTree()
    {
        // If another GameServices has entered the tree since, Instance stays on that one.
        if (Instance == this) Instance = null;
    }

    public override void _Ready()
    {
        ArticlesRegistry.LoadFromDirectory(GodotPaths.ArticlesDirectory, article => article.Id);
        ImageRegistry.LoadFromDirectory(GodotPaths.ImagesDirectory, image => image.Id);
        MysteryRegistry.LoadFromDirectory(GodotPaths.MysteriesDirectory, mystery => mystery.Id);
        SoftwareRegistry.LoadFromDirectory(GodotPaths.SoftwaresDirectory, software => software.Id);

        // Desktop and Notifications stay null until this point, unlike the four services created
        // with the object, so they can be read only after _Ready; the exported containers must be
        // set by then.
        Desktop = new DesktopService(_windowsContainer);
        Notifications = new NotificationService(_desktopCanvas);

        Robot.Initialize(GD.Load<RobotAssistantResource>(GodotPaths.RobotAssistantPath));
        Mysteries.LoadMystery(FirstMysteryId);
    }
}
