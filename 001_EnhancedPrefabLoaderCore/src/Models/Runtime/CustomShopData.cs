using System.Collections.Generic;
using EnhancedPrefabLoader.API.Models;
using UnityEngine;

namespace EnhancedPrefabLoader.Core.Models.Runtime;

/// <summary>
/// A phone shop declared by a bundle. The app strings go to the phone bridge as given; the site
/// images are null when the bundle names none. The three item lists start empty and are filled when
/// the shops are built.
/// </summary>
internal class CustomShopData
{
    internal string PhoneAppId { get; set; }
    internal string AppDisplayName { get; set; }
    internal string AppIcon { get; set; }
    internal string AppInnerBGImage { get; set; }
    internal string AppOuterBGImage { get; set; }
    internal StreamingAsset<Sprite> SiteLogo { get; set; }
    internal StreamingAsset<Sprite> SiteHeader { get; set; }
    internal StreamingAsset<Sprite> SiteBackground { get; set; }
    internal List<RestockData> TCG { get; set; } = [];
    internal List<RestockData> Accessories { get; set; } = [];
    internal List<RestockData> Figurines { get; set; } = [];
}
