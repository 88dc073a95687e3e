/*
 * Exposes one event that hands an article resource to its subscribers.
 */
using Crazy2026.Infrastructure.Resources;
using System;

namespace Crazy2026.Application.Events;

public sealed class GameEventBus
{
    public event Action<ArticleResource> OnArticleRevealed;
}
