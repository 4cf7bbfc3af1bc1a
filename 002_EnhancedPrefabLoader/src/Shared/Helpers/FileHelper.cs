using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EnhancedPrefabLoader.Shared.Helpers
{
    public static class FileHelper
    {
        public const string BundleDirectoryPattern = "*_prefabloader";

        /// <summary>
        /// Matches folder names ending in "_prefabloader" at any depth, ignoring case. It throws if
        /// basePath does not exist.
        /// </summary>
        public static List<string> GetAllBundleDescriptorsIn(string basePath)
        {
            var directories = Directory.EnumerateDirectories(basePath, BundleDirectoryPattern, new EnumerationOptions
            {
                RecurseSubdirectories = true,
                MatchCasing = MatchCasing.CaseInsensitive
            });

            // When one matching folder sits inside another, its files are found under each
            // matching ancestor, and listed once.
            return directories
                .SelectMany(d => Directory.GetFiles(d, "*.json", SearchOption.AllDirectories))
                .Distinct()
                .ToList();
        }
    }
}
