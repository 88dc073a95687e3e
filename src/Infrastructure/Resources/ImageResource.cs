using Godot;

namespace Crazy2026.Infrastructure.Resources;

/// <summary>
/// Data source for ImageViewer software. Holds one image and its display title.
/// </summary>
[GlobalClass]
public partial class ImageResource : Resource
{
    [Export] public string Id { get; set; } = string.Empty;
    [Export] public string Title { get; set; } = string.Empty;
    /// <summary>
    /// Nullable because an image can be left unassigned in the editor.
    /// </summary>
    [Export] public Texture2D? Image { get; set; }
}
