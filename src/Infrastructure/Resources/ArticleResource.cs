using Godot;

namespace Crazy2026.Infrastructure.Resources;

/// <summary>
/// Authored content for a news article shown in the ArticleBrowser minigame.
/// </summary>
[GlobalClass]
public partial class ArticleResource : Resource
{
	/// <summary>
	/// Defaults to empty rather than null so consumers never see a missing string from an unset
	/// field.
	/// </summary>
	[Export] public string Id { get; set; } = string.Empty;
	[Export] public string Title { get; set; } = string.Empty;

	[Export(PropertyHint.MultilineText)]
	public string Body { get; set; } = string.Empty;
}
