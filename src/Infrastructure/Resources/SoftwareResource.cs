using Crazy2026.Domain.Desktop;
using Crazy2026.Domain.Enums;
using Godot;

namespace Crazy2026.Infrastructure.Resources;

/// <summary>
/// Configures a desktop software entry: id, display name, and the PackedScene
/// whose root node implements ISoftwareView at runtime.
/// </summary>
[GlobalClass]
public partial class SoftwareResource : Resource
{
	[Export] public SoftwareId Id { get; set; }
	[Export] public string DisplayName { get; set; }
	[Export] public Texture2D? Icon { get; set; }
	[Export] public PackedScene? ViewScene { get; set; }

	/// <summary>
	/// Returns null when the scene is missing or its root lacks ISoftwareView, logging the reason.
	/// </summary>
	public ISoftwareView? CreateView()
	{
		if (ViewScene == null)
		{
			GD.PrintErr($"[SoftwareResource] ViewScene is not assigned for {DisplayName}.");
			return null;
		}

		// Instantiate creates a new node tree on every call, so each view is a fresh instance.
		var node = ViewScene.Instantiate();
		if (node is ISoftwareView view)
		{
			return view;
		}

		GD.PrintErr($"[SoftwareResource] Scene root for {DisplayName} does not implement ISoftwareView.");
		// Frees the rejected instance so it does not leak as an orphan node.
		node.QueueFree();
		return null;
	}
}
