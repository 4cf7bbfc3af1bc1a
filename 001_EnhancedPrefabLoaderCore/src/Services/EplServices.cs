/*
 * Creates and holds one instance of each service and manager used by the loader. Every instance is
 * built in the constructor except the save data service, which is passed in. Internal code reaches
 * the concrete types through the internal properties. The public interface exposes seven of them
 * through explicit interface members that return these same instances, so anything configured
 * through the API is visible internally. The private setters are assigned only in the constructor,
 * so the set of instances is fixed once construction finishes.
 */
using EnhancedPrefabLoader.API.Services;
using EnhancedPrefabLoader.Core.Assets;
using EnhancedPrefabLoader.Core.Services.Internal;
using EnhancedPrefabLoader.Core.Shops;
using EnhancedPrefabLoader.Core.Trading;

namespace EnhancedPrefabLoader.Core.Services;

internal class EplServices : IEplServices
{
    internal MenuService MenuService { get; private set; }

    internal CardExpansionService CardExpansionService { get; private set; }

    internal ItemService ItemService { get; private set; }

    /// <summary>
    /// The property name differs from its type; this is the one instance supplied by the caller
    /// rather than created here.
    /// </summary>
    internal SaveDataService SaveDataManager { get; private set; }

    internal BundleManager BundleManager { get; private set; }

    internal StreamingAssetService StreamingAssetService { get; private set; }

    internal ShopService ShopService { get; private set; }

    internal ShopInventoryManager ShopInventoryManager { get; private set; }

    internal CardUIService CardUIService { get; private set; }

    internal FurnitureService FurnitureService { get; private set; }

    internal DecoService DecoService { get; private set; }

    internal CollectionBinderService CollectionBinderService { get; private set; }

    internal CardExpansionSelectService CardExpansionSelectService { get; private set; }

    internal CardRaritySelectService CardRaritySelectService { get; private set; }

    internal WorkerPackOpenerScreenService WorkerPackOpenerScreenService { get; private set; }

    internal CardTradeManager CardTradeManager { get; private set; }

    internal PlayTableService PlayTableService { get; private set; }

    internal SettingsScreenService SettingsScreenService { get; private set; }

    internal BundleMaintenanceService BundleMaintenanceService { get; private set; }

    internal ScriptHookService ScriptHookService { get; private set; }
    internal PriceTagAtlasService PriceTagAtlasService { get; private set; }

    /// <summary>
    /// These explicit members return the same objects as the internal properties, narrowed to their
    /// public interfaces.
    /// </summary>
    IItemService IEplServices.ItemService => ItemService;

    ICardExpansionService IEplServices.CardExpansionService => CardExpansionService;

    ICardUIService IEplServices.CardUIService => CardUIService;

    IMenuService IEplServices.MenuService => MenuService;

    IFurnitureService IEplServices.FurnitureService => FurnitureService;

    IDecoService IEplServices.DecoService => DecoService;

    IBundleMaintenanceService IEplServices.BundleMaintenanceService => BundleMaintenanceService;

	public EplServices(SaveDataService saveDataManager)
	{
		MenuService = new MenuService();
		CardExpansionService = new CardExpansionService();
		ItemService = new ItemService();
		// The passed-in service is stored as given.
		SaveDataManager = saveDataManager;
		BundleManager = new BundleManager();
		StreamingAssetService = new StreamingAssetService();
		ShopService = new ShopService();
		ShopInventoryManager = new ShopInventoryManager();
		// The CardUIService constructor loads the embedded mask into a Unity texture and sprite,
		// so constructing this class does Unity object work.
		CardUIService = new CardUIService();
		FurnitureService = new FurnitureService();
		DecoService = new DecoService();
		CollectionBinderService = new CollectionBinderService();
		CardExpansionSelectService = new CardExpansionSelectService();
		CardRaritySelectService = new CardRaritySelectService();
		WorkerPackOpenerScreenService = new WorkerPackOpenerScreenService();
		CardTradeManager = new CardTradeManager();
		PlayTableService = new PlayTableService();
		SettingsScreenService = new SettingsScreenService();
		BundleMaintenanceService = new BundleMaintenanceService();
		ScriptHookService = new ScriptHookService();
		PriceTagAtlasService = new PriceTagAtlasService();
	}
}
