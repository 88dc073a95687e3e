using Godot;

namespace Crazy2026.Infrastructure.Resources;

/// <summary>
/// Everything the RobotAssistant minigame shows: how-to-play text,
/// small-talk lines cycled at intervals, and task-thinking duration.
/// </summary>
[GlobalClass]
public partial class RobotAssistantResource : Resource
{
	[Export(PropertyHint.MultilineText)]
	public string HowToPlayText { get; set; } = string.Empty;

	[Export] public DialogLine[] SmallTalkLines { get; set; } = System.Array.Empty<DialogLine>();
	/// <summary>
	/// Defaults are seconds; the small-talk min and max bound the interval between cycled lines.
	/// </summary>
	[Export] public float TaskThinkingSeconds { get; set; } = 12f;
	[Export] public float SmallTalkMinIntervalSeconds { get; set; } = 20f;
	[Export] public float SmallTalkMaxIntervalSeconds { get; set; } = 45f;
}
