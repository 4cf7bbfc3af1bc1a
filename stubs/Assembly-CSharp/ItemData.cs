// Stand-in for the game's Assembly-CSharp (the game can't be had here): plain data classes of items,
// monsters, objects, restocking, shop decorations and tournaments.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data holders for items, meshes, prices, monsters, objects, restocking, decorations and
/// tournament prizes. GetItemVolume multiplies the three dimensions. The market price ignores the
/// index and card grade and scales the generated price by the percent, so a price of 10 at 5
/// percent gives 10.5. MonsterData.GetIcon always returns null here.
/// </summary>
public class ItemData
{
    public string name;
    public Sprite icon;
    public EItemCategory category;
    public float baseCost;
    public float marketPriceMinPercent;
    public float marketPriceMaxPercent;
    public EItemType boxFollowItemPrice = EItemType.None;
    public List<EPriceChangeType> affectedPriceChangeType = new List<EPriceChangeType>();
    public bool isHideItemUntilUnlocked;
    public bool isNotBoosterPack;
    public bool isTallItem;
    public float iconScale = 1f;
    public float posYOffsetInBox;
    public float scaleOffsetInBox;
    public Vector3 colliderPosOffset;
    public Vector3 colliderScale;
    public Vector3 itemDimension;
    public Vector3 itemHandScaleOffset;

    public float GetItemVolume() => itemDimension.x * itemDimension.y * itemDimension.z;
}

public class ItemMeshData
{
    public Mesh mesh;
    public Mesh meshSecondary;
    public Material material;
    public Material materialSecondary;
    public List<Material> materialList;
}

public class ItemTypeAmount
{
    public EItemType itemType;
    public int amount;
}

public class PackageBoxItemSaveData
{
    public ItemTypeAmount itemTypeAmount;
}

public class MarketPrice
{
    public float generatedMarketPrice;
    public float pricePercentChangeList;
    public List<float> pastPricePercentChangeList = new List<float>();

    public float GetMarketPrice(int index, int cardGrade) => GetMarketPriceCustomPercent(pricePercentChangeList, index, cardGrade);

    public float GetMarketPriceCustomPercent(float percent, int index, int cardGrade) => generatedMarketPrice * (1f + percent / 100f);
}

public class MonsterData
{
    public string Name;
    public string Description;
    public EMonsterType MonsterType;
    public EMonsterType PreviousEvolution;
    public EMonsterType NextEvolution;
    public ERarity Rarity;
    public EElementIndex ElementIndex;

    public string GetName() => Name;

    public string GetRarityName() => Rarity.ToString();

    public Sprite GetIcon(ECardExpansionType cardExpansionType) => null;
}

public class ObjectData
{
    public string name;
    public EObjectType objectType;
    public float decoBonus;
    public InteractableObject spawnPrefab;
}

public class RestockData
{
    public string name;
    public int index;
    public EItemType itemType;
    public bool isBigBox;
    public bool ignoreDoubleImage;
    public bool isHideItemUntilUnlocked;
    public float licensePrice;
    public int licenseShopLevelRequired;
}

public class ShopDecoData
{
    public string name;
    public string mainNameText;
    public float price;
    public Color color;
    public float smoothness;
}

public struct StoredBoxRecord
{
    public EItemType itemType;
    public int amount;
}

public class TableGameItemSetData
{
    public EItemType playMatType;
    public EItemType deckBoxType;
    public EItemType comicBookType;
}

public class TournamentData
{
    public List<TournamentPrizeDataList> m_PrizeDataList = new List<TournamentPrizeDataList>();
}

public class TournamentPrizeDataList
{
    public List<TournamentPrizeData> m_PrizeDataList = new List<TournamentPrizeData>();
}

public class TournamentPrizeData
{
    public CardData m_CardData;
    public EItemType m_ItemType = EItemType.None;
    public int m_Count;

    public bool IsCard() => m_CardData != null;

    public bool IsItem() => m_CardData == null && m_ItemType != EItemType.None;
}
