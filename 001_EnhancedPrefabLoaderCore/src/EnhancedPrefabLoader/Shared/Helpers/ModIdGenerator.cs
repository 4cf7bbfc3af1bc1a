/*
 * Builds a mod id from the parent folder of the given path: the folder's name, an underscore, then
 * the first eight uppercase hex digits of a SHA-1 of its lower-cased full path.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EnhancedPrefabLoader.Shared.Helpers;

public static class ModIdGenerator
{
    public static string GenerateFromDirectory(string directory)
    {
        var parent = Path.GetDirectoryName(directory);
        // A path with no parent, such as a root, uses the path itself.
        var normalized = new DirectoryInfo(string.IsNullOrEmpty(parent) ? directory : parent);
        var folderName = normalized.Name;
        var pathForId = normalized.FullName;
        using var sha = SHA1.Create();
        var hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(pathForId.ToLowerInvariant()))).Replace("-", "");
        return $"{folderName}_{hash.Substring(0, 8)}";
    }
}
