/*
 * Keyed in-memory store of Godot resources, filled item by item or by loading every resource in a
 * directory and keying each one through a selector.
 */
using Crazy2026.Infrastructure.Godot;
using Crazy2026.Domain.Abstractions;
using Godot;

namespace Crazy2026.Infrastructure.Content;

public class GenericRepository<TKey, TValue> : IRepository<TKey, TValue>
	where TValue : Resource
{
	readonly Dictionary<TKey, TValue> _registry = [];

	/// <summary>
	/// An unknown key returns null rather than throwing.
	/// </summary>
	public TValue GetById(TKey id) => _registry.GetValueOrDefault(id);

	public IReadOnlyList<TValue> GetAll() => [.. _registry.Values];

	public void Add(TKey id, TValue item)
	{
		// A null key or item is silently ignored, and a duplicate key overwrites the earlier item.
		if (id == null || item == null){return;}
		_registry[id] = item;
	}

	public void LoadFromDirectory(string directoryPath, Func<TValue, TKey> keySelector)
	{
		var resources = CustomResourceLoader.LoadAll<TValue>(directoryPath);
		
		foreach (var resource in resources)
		{
			TKey id = keySelector(resource);
			Add(id, resource);
		}
	}
}
