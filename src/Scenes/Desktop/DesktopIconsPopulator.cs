/*
 * On ready, adds one desktop icon child per registered software entry, each configured from that
 * entry.
 */
using Crazy2026.Infrastructure.Resources;
using Godot;

namespace Crazy2026.Scenes.Desktop;

public partial class DesktopIconsPopulator : Control
{
    [Export]
    private PackedScene desktopIconScene;

    public override void _Ready()
    {
        foreach (var software in GameServices.Instance.SoftwareRegistry.GetAll())
        {
            // Needs the exported scene assigned, with a DesktopIcon root.
            var icon = desktopIconScene.Instantiate<DesktopIcon>();
            icon.Setup(software);
            AddChild(icon);
        }
    }
}
