// Stand-in for the game's Assembly-CSharp (the game can't be had here): plain data classes, A to InteractionPlayerController.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CardData
{
    public bool isDestiny;
    public bool isFoil;
    public bool isNew;
    public ECardBorderType borderType;
    public ECardExpansionType expansionType;
    public EMonsterType monsterType;
    public int cardGrade;
    public int gradedCardIndex;
    public ECardBorderType GetCardBorderType() => borderType;
}

[Serializable]
public class CardUISetting
{
    public ECardExpansionType expansionType;
}

[Serializable]
public class CompactCardDataAmount
{
    public bool isDestiny;
    public ECardExpansionType expansionType;
    public int amount;
    public int cardSaveIndex;
    public int gradedCardIndex;
}

[Serializable]
public class ControllerBtnList
{
    public List<ControllerButton> rowList = new List<ControllerButton>();
}

[Serializable]
public class CustomerTournamentData
{
    public List<TournamentPrizeData> m_PrizeDataList = new List<TournamentPrizeData>();
    public TournamentPrizeData m_TargetPrizeData;
}

[Serializable]
public class CustomerTradeData
{
    public bool m_IsTrading;
    public CardData m_CardData_L;
    public CardData m_CardData_R;
    public float m_LastPriceSet;
    public float m_PriceSet;
    public float m_SellCardAskPrice;
    public int m_DeclineCount;
    public int m_MaxDeclineCount;
}

// Placeholder name: the plugin reaches this type only through CPlayerData.m_DeckCompactCardDataList.
[Serializable]
public class DeckCompactCardDataList
{
    public List<CompactCardDataAmount> compactCardDataAmountList = new List<CompactCardDataAmount>();
}

[Serializable]
public class DecoData
{
    public EDecoType decoType;
    public InteractableObject spawnPrefab;
    public string name;
}

[Serializable]
public class DecoPurchaseData
{
    public float price;
    public int levelRequirement;
    public Sprite icon;
    public string mainNameText;
    public string name;
}

[Serializable]
public class FloatList
{
    public List<float> floatDataList = new List<float>();
}

[Serializable]
public class FurniturePurchaseData
{
    public EObjectType objectType;
    public float price;
    public int levelRequirement;
    public Sprite icon;
    public string description;
    public string name;
}

// Placeholder name: the plugin reaches this type only through CPlayerData's grading fields.
[Serializable]
public class GradeCardSubmitSet
{
    public float m_MinutePassed;
    public List<CardData> m_CardDataList = new List<CardData>();
}
