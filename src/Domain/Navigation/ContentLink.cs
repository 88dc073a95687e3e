namespace Crazy2026.Domain.Navigation;

public readonly struct ContentLink
{
	const string SchemeSeparator = "://";

	public ContentLinkScheme Scheme { get; }
	public string Target { get; }

	ContentLink(ContentLinkScheme scheme, string target)
	{
		Scheme = scheme;
		Target = target;
	}

	public static bool TryParse(string href, out ContentLink link)
	{
		link = default;

		if (string.IsNullOrWhiteSpace(href))
		{
			return false;
		}

		int separatorIndex = href.IndexOf(SchemeSeparator, StringComparison.Ordinal);

		// Index 0 means an empty scheme and -1 means no separator; both are rejected.
		if (separatorIndex <= 0)
		{
			return false;
		}

		string schemeText = href[..separatorIndex];
		string target = href[(separatorIndex + SchemeSeparator.Length)..];

		if (string.IsNullOrEmpty(target))
		{
			return false;
		}

		if (!TryParseScheme(schemeText, out ContentLinkScheme scheme))
		{
			return false;
		}

		link = new ContentLink(scheme, target);

		return true;
	}

	static bool TryParseScheme(string schemeText, out ContentLinkScheme scheme)
	{
		// Matching is exact and case-sensitive, so "Article" is rejected.
		switch (schemeText)
		{
			case "article":
				scheme = ContentLinkScheme.Article;
				return true;

			case "image":
				scheme = ContentLinkScheme.Image;
				return true;

			// The out value is set only because it must be assigned; the false result is what
			// callers check.
			default:
				scheme = ContentLinkScheme.Article;
				return false;
		}
	}
}
