/*
 * Generic store of Godot resources keyed by TKey, filled item by item or from a directory through
 * a key selector.
 */
using Godot;
using System;
using System.Collections.Generic;

namespace Crazy2026.Domain.Abstractions;

public interface IRepository<in TKey, TValue> where TValue : Resource
{
    TValue GetById(TKey id);
    IReadOnlyList<TValue> GetAll();
    void Add(TKey id, TValue item);

    void LoadFromDirectory(string directoryPath, Func<TValue, TKey> keySelector);
}
