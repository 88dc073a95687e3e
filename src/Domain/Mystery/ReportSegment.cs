/*
 * Immutable report piece, either literal text or a named blank, created only by the two factories,
 * which leave the unused field null.
 */
namespace Crazy2026.Domain.Mystery;

public class ReportSegment
{
	public bool IsBlank { get; }
	public string Text { get; }
	public string BlankId { get; }

	ReportSegment(bool isBlank, string text, string blankId)
	{
		IsBlank = isBlank;
		Text = text;
		BlankId = blankId;
	}

	public static ReportSegment Literal(string text)
	{
		return new ReportSegment(false, text, null);
	}

	public static ReportSegment Blank(string blankId)
	{
		return new ReportSegment(true, null, blankId);
	}
}
