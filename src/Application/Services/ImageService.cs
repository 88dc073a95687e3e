/*
 * Looks up images by id in the shared image registry and keeps the last one found as CurrentImage.
 * A hit raises ImageChanged; a miss logs an error, raises ImageNotFound and leaves the previous
 * image in place.
 */
using Crazy2026.Infrastructure.Resources;
using Godot;
using System;

namespace Crazy2026.Application.Services;

public sealed class ImageService
{
    public ImageResource CurrentImage { get; private set; }
    public event Action<ImageResource> ImageChanged;
    public event Action<string> ImageNotFound;

    public bool OpenImage(string imageId)
    {
        var image = GameServices.Instance.ImageRegistry.GetById(imageId);
        if (image is null)
        {
            GD.PrintErr($"[ImageService] Image with ID '{imageId}' not found.");
            ImageNotFound?.Invoke(imageId);
            return false;
        }

        CurrentImage = image;
        ImageChanged?.Invoke(image);
        return true;
    }

    /// <summary>
    /// Clearing raises no event, so listeners keep showing the old image until the next successful
    /// open.
    /// </summary>
    public void Clear() => CurrentImage = null;
}
