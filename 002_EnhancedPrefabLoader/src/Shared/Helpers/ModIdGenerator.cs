/*
 * Builds a mod id from a directory's parent: the parent's folder name, then "_", then the first 8
 * hex characters of a SHA-1 of its lowercased full path, so folders with the same name in
 * different places get different ids.
 */
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace EnhancedPrefabLoader.Shared.Helpers
{
    public static class ModIdGenerator
    {
        public static string GenerateFromDirectory(string directory)
        {
            var parentDir = Path.GetDirectoryName(directory);
            // If there is no parent part, the directory itself is used.
            var dirInfo = new DirectoryInfo(string.IsNullOrEmpty(parentDir) ? directory : parentDir);

            var parentPath = dirInfo.FullName;
            var lastFolderName = dirInfo.Name;

            using var sha = SHA1.Create();
            var bytes = Encoding.UTF8.GetBytes(parentPath.ToLowerInvariant());
            var hash = System.BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").Substring(0, 8);

            return $"{lastFolderName}_{hash}";
        }
    }
}
