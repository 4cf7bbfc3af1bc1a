using System.Linq;


namespace EnhancedPrefabLoader.Shared.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns a name written in a descriptor into the enum member name the patcher adds and the
        /// plugin parses: only ASCII letters, digits and underscores are kept, so "Rare Holo!"
        /// becomes "RareHolo", valid names such as "Default" and "None" come back unchanged, and a
        /// second pass changes nothing. Null or empty input is returned as it is.
        /// </summary>
        public static string Sanitize(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return new string(value.Where(c => c == '_' || (c < 128 && char.IsLetterOrDigit(c))).ToArray());
        }
    }
}
