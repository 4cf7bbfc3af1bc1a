/*
 * Descriptor entry for a custom shop's phone app and website images. IsValid starts true and has
 * an internal setter, so only code in the same assembly can mark an entry invalid.
 */
namespace EnhancedPrefabLoader.Shared.Models
{
    public class CustomShopInfo
    {
        public string PhoneAppId { get; set; } = string.Empty;
        public string AppDisplayName { get; set; } = string.Empty;
        public string AppIcon { get; set; } = string.Empty;
        public string AppInnerBGImage { get; set; } = string.Empty;
        public string AppOuterBGImage { get; set; } = string.Empty;
        public string SiteLogo { get; set; } = string.Empty;
        public string SiteHeader { get; set; } = string.Empty;
        public string SiteBackground { get; set; } = string.Empty;
        public bool IsValid { get; internal set; } = true;
    }
}
