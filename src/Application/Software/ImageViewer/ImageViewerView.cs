/*
 * Displays the shared image service's current image, title and texture, and follows its change
 * event while the window is open; closing unsubscribes and then clears that service.
 */
using Crazy2026.Domain.Desktop;
using Godot;

namespace Crazy2026.Application.Software.ImageViewer;

public partial class ImageViewerView : Control, ISoftwareView
{
	[Export] Label _titleLabel;
	[Export] TextureRect _imageDisplay;

	public Control Root => this;

	public void OnWindowOpened()
	{
		GameServices.Instance.Images.ImageChanged += LoadImage;

		var image = GameServices.Instance.Images.CurrentImage;

		// Nothing is shown until an image exists or the event fires.
		if (image is not null)
		{
			LoadImage(image);
		}
	}

	public void OnWindowClosed()
	{
		GameServices.Instance.Images.ImageChanged -= LoadImage;
		GameServices.Instance.Images.Clear();
	}

	void LoadImage(Infrastructure.Resources.ImageResource image)
	{
		_titleLabel.Text = image.Title;
		_imageDisplay.Texture = image.Image;
	}
}
