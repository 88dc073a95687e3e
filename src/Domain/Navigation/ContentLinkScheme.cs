/*
 * Two link targets: article content or image content.
 */
namespace Crazy2026.Domain.Navigation;

public enum ContentLinkScheme
{
    Article,
    Image,
}
