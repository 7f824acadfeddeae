/*
 * Computes the lowercase hex SHA-256 of a file by streaming it through a 1 MiB buffer, checking
 * the token on each read.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace ZALRATEC.Next.Core;

internal static class Hashing
{
    public static async Task<string> Sha256Async(
        string path, CancellationToken ct = default, Action<long>? onBytes = null)
    {
        const int bufferSize = 1024 * 1024;
        await using var stream = new FileStream(
            path, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize, FileOptions.SequentialScan | FileOptions.Asynchronous);

        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var buffer = new byte[bufferSize];
        int n;
        while ((n = await stream.ReadAsync(buffer, ct)) > 0)
        {
            hash.AppendData(buffer, 0, n);
            // This is called once per read with that read's length. A 2.5 MiB file usually gives
            // 1048576, 1048576, then 524288.
            onBytes?.Invoke(n);
        }
        return Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
    }
}
