using Godot;

namespace Crazy2026.Infrastructure.Resources;

/// <summary>
/// A blank: an Id referenced by {{Id}} placeholders in the
/// report template, plus the answer to type to fill it.
/// </summary>
[GlobalClass]
public partial class BlankAnswerResource : Resource
{
	/// <summary>
	/// Must match the text between the braces of a {{Id}} placeholder in the report template.
	/// </summary>
	[Export] public string Id { get; set; } = string.Empty;
	[Export] public string Answer { get; set; } = string.Empty;
}
