/*
 * Loads each .tres file listed directly in a resource directory as the requested Resource type,
 * dropping files that fail to load or are of another type.
 */
using Godot;

namespace Crazy2026.Infrastructure.Godot;

public sealed class CustomResourceLoader
{
	static public IReadOnlyList<TResource> LoadAll<TResource>(string path)
		where TResource : Resource
	{
		return GetTresFiles(path)
			.Select(file => ResourceLoader.Load<Resource>(file) as TResource)
			.Where(res => res is not null)
			.ToList();
	}

	static IEnumerable<string> GetTresFiles(string resourceDirectoryPath)
	{
		string safePath = resourceDirectoryPath.EndsWith("/")
			? resourceDirectoryPath
			: resourceDirectoryPath + "/";

		string[] files = ResourceLoader.ListDirectory(safePath);

		// A missing or empty directory logs a warning and yields nothing.
		if (files is null || files.Length == 0)
		{
			GD.PushWarning($"[CustomResourceLoader] No resources found or directory empty: {safePath}");
			yield break;
		}

		foreach (string fileName in files)
		{
			// Entries ending in "/" are subdirectories and are not searched.
			if (!fileName.EndsWith("/") && fileName.EndsWith(".tres"))
			{
				yield return safePath + fileName;
			}
		}
	}
}
