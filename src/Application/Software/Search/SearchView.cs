/*
 * Searches the article registry for a trimmed query found in a title or body, ignoring case after
 * normalization, and lists each hit as a colored link followed by a short plain-text snippet.
 * Clicking a link that parses as an article link opens the first software whose display name
 * contains "Browser" and then navigates the article service to its target. An empty query, and
 * startup, show a grey prompt instead of results.
 */
using Crazy2026.Domain.Desktop;
using Crazy2026.Domain.Navigation;
using Godot;
using Godot.Collections;

namespace Crazy2026.Application.Software.Search;

public partial class SearchView : Control, ISoftwareView
{
	[ExportGroup("UI Components")]
	[Export] LineEdit      _searchBar;
	[Export] Button        _searchButton;
	[Export] RichTextLabel _resultsDisplay;

	const string LinkColorCode    = "#0058A3";
	const int    SnippetMaxLength = 80;

	public Control Root => this;

	public override void _Ready()
	{
		_searchButton.Pressed    += OnSearchTriggered;
		// The submitted text is ignored because OnSearchTriggered rereads the bar itself.
		_searchBar.TextSubmitted += _ => OnSearchTriggered();
		_resultsDisplay.MetaClicked += OnResultLinkClicked;

		ClearDisplay();
	}

	void OnSearchTriggered()
	{
		string query = _searchBar.Text.Trim();

		if (string.IsNullOrEmpty(query))
		{
			ClearDisplay();
			return;
		}

		ExecuteSearch(query);
	}

	public void OnWindowOpened()
	{
		_searchBar.GrabFocus();
	}

	public void OnWindowClosed()
	{
	}

	void ExecuteSearch(string query)
	{
		_resultsDisplay.Clear();

        // The article with id "cheat" is always excluded, whatever the query.
        var results = GameServices.Instance.ArticlesRegistry
			.GetAll()
			.Where(article =>
				article.Id != "cheat" &&
				(article.Title.NormalizeForComparison().Contains(query.NormalizeForComparison(), System.StringComparison.OrdinalIgnoreCase) ||
                 article.Body.NormalizeForComparison().Contains(query.NormalizeForComparison(), System.StringComparison.OrdinalIgnoreCase)))
			.ToList();

		if (!results.Any())
		{
			// Escaping "[" as [lb] keeps a typed query from opening BBCode tags in the label.
			_resultsDisplay.AppendText($"Aucun résultat trouvé pour : \"{query.Replace("[", "[lb]")}\"");
			return;
		}

		foreach (var res in results)
		{
			string cleanText = StripBbCode(res.Body);

			// A 100-character body becomes its first 80 characters, trimmed, plus "...".
			if (cleanText.Length > SnippetMaxLength)
			{
				cleanText = cleanText[..SnippetMaxLength].Trim() + "...";
			}

			_resultsDisplay.PushParagraph(
				HorizontalAlignment.Left,
				Control.TextDirection.Auto,
				"",
				TextServer.StructuredTextParser.Default,
				TextServer.JustificationFlag.Kashida |
				TextServer.JustificationFlag.WordBound |
				TextServer.JustificationFlag.SkipLastLine |
				TextServer.JustificationFlag.DoNotSkipSingleLine);
			
			_resultsDisplay.AppendText($"[color={LinkColorCode}][url=article://{res.Id}]{res.Title}[/url][/color]\n");
			_resultsDisplay.AppendText($"[font_size=32][color=grey]{cleanText}[/color][/font_size]\n\n");
			
			_resultsDisplay.Pop();
		}
	}

	void OnResultLinkClicked(Variant meta)
	{
		if (!ContentLink.TryParse(meta.AsString(), out ContentLink link))
		{
			return;
		}

		if (link.Scheme != ContentLinkScheme.Article)
		{
			return;
		}

		var browser = GameServices.Instance.SoftwareRegistry
			.GetAll()
			.FirstOrDefault(s => s.DisplayName.Contains("Browser"));

		if (browser is null)
		{
			return;
		}

		// The window is opened before navigating, so the browser exists when the article changes.
		GameServices.Instance.Desktop.OpenWindow(browser);
		GameServices.Instance.Articles.NavigateTo(link.Target);
	}

	void ClearDisplay()
	{
		_resultsDisplay.Clear();
		_resultsDisplay.AppendText("[color=gray][center]Entrez un mot-clé pour lancer la recherche dans les archives...[/center][/color]");
	}

	static string StripBbCode(string bbcodeText)
	{
		if (string.IsNullOrEmpty(bbcodeText))
		{
			return string.Empty;
		}

		// Removes anything like [tag] or [/tag], so "[b]Hi[/b]" becomes "Hi".
		return System.Text.RegularExpressions.Regex.Replace(bbcodeText, @"\[\/?[^\]]+\]", string.Empty);
	}
}
