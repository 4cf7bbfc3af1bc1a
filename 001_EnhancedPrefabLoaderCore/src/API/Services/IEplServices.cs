namespace EnhancedPrefabLoader.API.Services;

/// <summary>
/// The services other mods may use. Each property returns the one live instance.
/// </summary>
public interface IEplServices
{
    /// <summary>
    /// Packs, item prices and licences.
    /// </summary>
    IItemService ItemService { get; }

    /// <summary>
    /// Card price and EXP generators, and foil chance.
    /// </summary>
    ICardExpansionService CardExpansionService { get; }

    /// <summary>
    /// Drawing mod cards in a CardUI.
    /// </summary>
    ICardUIService CardUIService { get; }

    /// <summary>
    /// Buttons in the expansion menus.
    /// </summary>
    IMenuService MenuService { get; }

    /// <summary>
    /// Furniture price and level.
    /// </summary>
    IFurnitureService FurnitureService { get; }

    /// <summary>
    /// Decoration price and level.
    /// </summary>
    IDecoService DecoService { get; }

    /// <summary>
    /// Uninstall state and price resets of bundles.
    /// </summary>
    IBundleMaintenanceService BundleMaintenanceService { get; }
}
