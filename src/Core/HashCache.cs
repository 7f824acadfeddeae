/*
 * Keeps a per-file hash cache for a client directory in a JSON file, keyed by relative path. Load
 * reads the file and falls back to an empty cache if reading fails. TryGet returns a stored hash
 * only while the file's size and UTC last-write time still match. Set and Forget change the
 * in-memory map and mark it dirty, and Save writes it back only when something changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZALRATEC.Next.Core;

internal sealed class HashCache
{
    private const string FileName = ".zalratec-hash-cache.json";

    /// <summary>
    /// Keys compare case-insensitively, so "Data/A.pak" and "data/a.pak" share one entry.
    /// </summary>
    private readonly ConcurrentDictionary<string, Entry> _entries
        = new(StringComparer.OrdinalIgnoreCase);

    private readonly string _path;
    /// <summary>
    /// Set true by Set or by a successful Forget; Save writes nothing while it is false and clears
    /// it after a successful write.
    /// </summary>
    private bool _dirty;

    private HashCache(string clientDir)
        => _path = Path.Combine(clientDir, FileName);

    public static HashCache Load(string clientDir)
    {
        var cache = new HashCache(clientDir);
        try
        {
            if (File.Exists(cache._path))
            {
                var doc = JsonSerializer.Deserialize<Document>(File.ReadAllText(cache._path));
                // Only version 1 documents with an entries map are loaded; anything else leaves
                // the cache empty.
                if (doc is { Version: 1, Entries: not null })
                    foreach (var (k, v) in doc.Entries) cache._entries[k] = v;
            }
        }
        catch (Exception ex)
        {
            Log.Warn("cache d'empreintes ignoré", ex);
            // Clearing here means a load that fails partway never leaves a partial set of entries.
            cache._entries.Clear();
        }
        return cache;
    }

    public bool TryGet(string relativePath, FileInfo file, out string sha)
    {
        // Size and last-write ticks must both match, so a file that is touched but unchanged still
        // counts as a miss.
        if (_entries.TryGetValue(relativePath, out var e)
            && e.Size == file.Length
            && e.LastWriteTicks == file.LastWriteTimeUtc.Ticks)
        {
            sha = e.Hash;
            return true;
        }
        sha = "";
        return false;
    }

    public void Set(string relativePath, FileInfo file, string sha)
    {
        // The hash is stored in lower case, the form Sha256Async returns.
        _entries[relativePath] = new Entry(file.Length, file.LastWriteTimeUtc.Ticks, sha.ToLowerInvariant());
        _dirty = true;
    }

    public void Forget(string relativePath)
    {
        if (_entries.TryRemove(relativePath, out _)) _dirty = true;
    }

    public void Save()
    {
        if (!_dirty) return;

        try
        {
            // The new content goes to a .tmp file and is then moved over the target, so a failed
            // write leaves the previous cache file in place.
            var tmp = _path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(new Document(1,
                _entries.ToDictionary(kv => kv.Key, kv => kv.Value))));
            File.Move(tmp, _path, overwrite: true);
            _dirty = false;
        }
        catch (Exception ex)
        {
            // _dirty stays true here, so a later Save tries again.
            Log.Warn("cache d'empreintes non enregistré", ex);
        }
    }

    private sealed record Entry(
        [property: JsonPropertyName("S")] long Size,
        [property: JsonPropertyName("M")] long LastWriteTicks,
        [property: JsonPropertyName("H")] string Hash);

    private sealed record Document(
        [property: JsonPropertyName("V")] int Version,
        [property: JsonPropertyName("E")] Dictionary<string, Entry>? Entries);
}
