using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EnhancedPrefabLoader.Shared.Helpers;

public static class FileHelper
{
    public const string BundleDirectoryPattern = "*_prefabloader";

    /// <summary>
    /// Returns every JSON descriptor inside any *_prefabloader directory under the given base path.
    /// </summary>
    public static List<string> GetAllBundleDescriptorsIn(string basePath)
    {
        // Directory names match case-insensitively at any depth. A matched folder nested inside
        // another matched folder has its JSON files returned once.
        var dirs = Directory.EnumerateDirectories(basePath, BundleDirectoryPattern,
            new EnumerationOptions { RecurseSubdirectories = true, MatchCasing = MatchCasing.CaseInsensitive });

        // Every JSON file under a match is taken, including ones in subfolders. A missing basePath
        // throws.
        return dirs.SelectMany(d => Directory.GetFiles(d, "*.json", SearchOption.AllDirectories)).Distinct().ToList();
    }
}
