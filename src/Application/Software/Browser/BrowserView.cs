/*
 * Shows articles in a rich text label and turns clicked link metadata into article navigation or
 * opening the image viewer. It listens to ArticleChanged only while its window is open, and each
 * opening restarts from the welcome article with an empty history.
 */
using Crazy2026.Domain.Desktop;
using Crazy2026.Domain.Navigation;
using Godot;

namespace Crazy2026.Application.Software.Browser;

public partial class BrowserView : Control, ISoftwareView
{
	[Export] private Label _titleLabel;
	[Export] private RichTextLabel _bodyLabel;
	[Export] private Button _backButton;

	public Control Root => this;

	public override void _Ready()
	{
		_bodyLabel.MetaClicked += OnMetaClicked;
		_backButton.Pressed += () => GameServices.Instance.Articles.NavigateBack();
	}

	public void OnWindowOpened()
	{
		// Subscribing before NavigateTo lets the welcome article's change event reach LoadArticle.
		GameServices.Instance.Articles.ArticleChanged += LoadArticle;

		GameServices.Instance.Articles.ClearHistory();
		GameServices.Instance.Articles.NavigateTo("welcome");
	}

	public void OnWindowClosed()
	{
		GameServices.Instance.Articles.ArticleChanged -= LoadArticle;
	}

	private void LoadArticle(Infrastructure.Resources.ArticleResource article)
	{
		_titleLabel.Text = article.Title;
		_bodyLabel.Text = article.Body;
		// CanGoBack is read after the service has updated its stack, so the back button's
		// container hides when there is nothing to return to.
		_backButton.GetParent<MarginContainer>().Visible = GameServices.Instance.Articles.CanGoBack;
	}

	private void OnMetaClicked(Variant meta)
	{
		var raw = meta.AsString();

		if (!ContentLink.TryParse(raw, out var link))
		{
			GD.PushWarning($"[BrowserView] Malformed link: {raw}");
			return;
		}

		switch (link.Scheme)
		{
			case ContentLinkScheme.Article:
				// Prints whether navigation succeeded; a missing article raises ArticleNotFound
				// instead of changing the view.
				GD.Print(GameServices.Instance.Articles.NavigateTo(link.Target));
				break;

			case ContentLinkScheme.Image:
				OpenImage(link.Target);
				break;
		}
	}

	private void OpenImage(string imageId)
	{
		var imageViewerManifest = GameServices.Instance.SoftwareRegistry.GetById(Domain.Enums.SoftwareId.ImageViewer);
		if (imageViewerManifest is null)
		{
			GD.PrintErr("[BrowserView] ImageViewer software resource not registered.");
			return;
		}

		GameServices.Instance.Desktop.OpenWindow(imageViewerManifest);

		GameServices.Instance.Images.OpenImage(imageId);
	}
}
