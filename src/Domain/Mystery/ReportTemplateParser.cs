/*
 * Splits a report template into ordered segments, where each {{id}} becomes a blank and the text
 * around matches becomes literal segments; null or empty input yields an empty list.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Crazy2026.Domain.Mystery;

public static partial class ReportTemplateParser
{
	[GeneratedRegex(@"\{\{(?<id>[^}]+)\}\}")]
	private static partial Regex BlankPattern();

	public static IReadOnlyList<ReportSegment> Parse(string template)
	{
		var segments = new List<ReportSegment>();

		if (string.IsNullOrEmpty(template))
		{
			return segments;
		}

		int cursor = 0;

		foreach (Match match in BlankPattern().Matches(template))
		{
			// Empty literals are skipped, so "A{{x}}{{y}}" gives Literal "A", Blank x, Blank y
			// with nothing between the blanks.
			if (match.Index > cursor)
			{
				segments.Add(ReportSegment.Literal(template.Substring(cursor, match.Index - cursor)));
			}

			segments.Add(ReportSegment.Blank(match.Groups["id"].Value));

			cursor = match.Index + match.Length;
		}

		if (cursor < template.Length)
		{
			segments.Add(ReportSegment.Literal(template.Substring(cursor)));
		}

		return segments;
	}
}
