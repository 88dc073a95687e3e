/*
 * Mutable data for one tutorial step, whose string properties default to empty and whose objective
 * is optional.
 */
namespace Crazy2026.Domain.Tutorial;

public class TutorialStep
{
    public string Text { get; set; } = string.Empty;
    public string TargetId { get; set; } = string.Empty; 
	public TutorialObjective? Objective { get; set; }
    public string AudioPath { get; set; } = string.Empty; 
}
