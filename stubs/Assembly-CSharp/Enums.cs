// Stand-in for the game's Assembly-CSharp (the game can't be had here): its enums, A to InteractionPlayerController.
// The preloader patcher appends mod values from 200000 up to EObjectType, EDecoObject, EItemType,
// ECardExpansionType, ERarity and ECollectionPackType, so each keeps a few base members.

public enum ECardBorderType { Base = 0, FirstEdition = 1, Silver = 2, Gold = 3, EX = 4, FullArt = 5, RUBY = 6, PORTAL = 7, BRILLIANT = 8, MYTHIC = 9, ADVENTURE = 10 }

public enum ECardExpansionType { Tetramon = 0, Destiny = 1, Ghost = 2, Starter = 3, FloorExpansion = 4 }

public enum ECollectionPackType { None = -1, BasicCardPack = 0, RareCardPack = 1, EpicCardPack = 2, LegendaryCardPack = 3, DestinyBasicCardPack = 4, DestinyRareCardPack = 5, DestinyEpicCardPack = 6, DestinyLegendaryCardPack = 7 }

// Placeholder name: the plugin reaches this type only through CollectionBinderFlipAnimCtrl.m_SortingType.
public enum ECollectionSortingType { Default = 0, Rarity = 1, Amount = 2, Price = 3 }

public enum ECtrlBtnXChangeMethod { EnforceTotalAmount = 0, Constant = 1, MoveBtnHorizontal = 2 }

public enum EDecoObject { None = -1, Poster = 0, Plant = 1, Lamp = 2 }

public enum EDecoType { Wall = 0, Poster = 1 }

public enum EElementIndex { PYRO = 0, HYDRO = 1, NATURAL = 2, ELECTRIC = 3 }

public enum EGameState { FreeRoam = 0 }

public enum EItemCategory { MainProduct = 0, PlayMat = 1, DeckBox = 2, ComicBook = 3 }

public enum EItemType
{
    None = -1, RareCardPack = 0, EpicCardPack = 1, LegendaryCardPack = 2, DestinyBasicCardPack = 3, DestinyRareCardPack = 4,
    DestinyEpicCardPack = 5, DestinyLegendaryCardPack = 6, FloorExpansion = 7, Nothing = 8, NONE = 9,
    // The base meshes the loader gives packs, boxes and bulk boxes that name no mesh of their own.
    BasicCardPack = 10, BasicCardBox = 11, BulkBox_TetramonBase = 12
}

public enum EMonsterType { None = 0 }

public enum EObjectType { None = -1, Shelf = 0, CardShelf = 1, WarehouseShelf = 2, Workbench = 3, PlayTable = 4 }

public enum EPriceChangeType { PUNCHOUT = 0, NORMAL = 1, RUBY = 2, PORTAL = 3, BRILLIANT = 4, MYTHIC = 5, ADVENTURE = 6, PYRO = 7, HYDRO = 8, NATURAL = 9, ELECTRIC = 10 }

public enum ERarity { Common = 0, Rare = 1, Epic = 2, Legendary = 3 }

public enum ERestockSortingType { LicenseLevelHighToLow = 0, LicenseLevelLowToHigh = 1, CostHighToLow = 2, CostLowToHigh = 3 }
