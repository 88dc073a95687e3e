using Godot;

namespace Crazy2026.Infrastructure.Resources;

/// <summary>
/// A single line of RobotAssistant dialogue.
/// </summary>
[GlobalClass]
public partial class DialogLine : Resource
{
	/// <summary>
	/// Multiline hint lets the editor author line breaks inside one dialogue line.
	/// </summary>
	[Export(PropertyHint.MultilineText)]
	public string Text { get; set; } = string.Empty;
}
