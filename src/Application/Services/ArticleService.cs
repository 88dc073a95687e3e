/*
 * Tracks the article being viewed and a back stack of earlier article ids, resolving ids through
 * the articles registry and raising ArticleChanged after each successful move.
 */
using System;
using System.Collections.Generic;
using Crazy2026.Infrastructure.Resources;

namespace Crazy2026.Application.Services;

public sealed class ArticleService
{
	private readonly Stack<string> _history = new();

	public event Action<ArticleResource> ArticleChanged;
	public event Action<string> ArticleNotFound;

	public ArticleResource CurrentArticle { get; private set; }

	public bool CanGoBack => _history.Count > 0;

	public bool NavigateTo(string articleId)
	{
		var article = GameServices.Instance.ArticlesRegistry.GetById(articleId);

		if (article is null)
		{
			ArticleNotFound?.Invoke(articleId);
			return false;
		}

		// The first navigation after a clear pushes nothing, so CanGoBack stays false until a
		// second article opens.
		if (CurrentArticle is not null)
			_history.Push(CurrentArticle.Id);

		CurrentArticle = article;
		ArticleChanged?.Invoke(article);
		return true;
	}

	public bool NavigateBack()
	{
		if (_history.Count == 0)
			return false;

		// The id is popped before lookup, so an unresolvable id is dropped while the current
		// article stays.
		var previousId = _history.Pop();
		var article = GameServices.Instance.ArticlesRegistry.GetById(previousId);

		if (article is null)
			return false;

		CurrentArticle = article;
		ArticleChanged?.Invoke(article);
		return true;
	}

	public void ClearHistory()
	{
		_history.Clear();
		CurrentArticle = null;
	}
}
