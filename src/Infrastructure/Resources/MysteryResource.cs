using Godot;

namespace Crazy2026.Infrastructure.Resources;

/// <summary>
/// Authored content for ReportDesk: a template with {{Id}} placeholders,
/// the blanks bound to those Ids, and an optional link to the next mystery.
/// </summary>
[GlobalClass]
public partial class MysteryResource : Resource
{
	[Export] public string Id { get; set; } = string.Empty;

	[Export(PropertyHint.MultilineText)]
	public string ReportTemplate { get; set; } = string.Empty;

	/// <summary>
	/// Empty array default means a mystery with no blanks iterates nothing instead of hitting null.
	/// </summary>
	[Export] public BlankAnswerResource[] BlankAnswers { get; set; } = System.Array.Empty<BlankAnswerResource>();
	/// <summary>
	/// Empty means no follow-up mystery is linked.
	/// </summary>
	[Export] public string NextMysteryId { get; set; } = string.Empty;
}
