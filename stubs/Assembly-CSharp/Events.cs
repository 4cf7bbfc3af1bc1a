// Stand-in for the game's Assembly-CSharp (the game can't be had here): CEventManager and the CEvent* events.
// QueueEvent hands an event at once to every listener added for the event's own type.
using System;
using System.Collections.Generic;

public delegate void EventDelegate<T>(T e) where T : CEvent;

public class CEventManager
{
    private static readonly Dictionary<Type, List<(Delegate Key, Action<CEvent> Invoke)>> s_Listeners = new Dictionary<Type, List<(Delegate, Action<CEvent>)>>();

    public static void AddListener<T>(EventDelegate<T> del) where T : CEvent
    {
        if (!s_Listeners.TryGetValue(typeof(T), out var listeners))
            s_Listeners[typeof(T)] = listeners = new List<(Delegate, Action<CEvent>)>();
        listeners.Add((del, e => del((T)e)));
    }

    public static void RemoveListener<T>(EventDelegate<T> del) where T : CEvent
    {
        if (s_Listeners.TryGetValue(typeof(T), out var listeners))
        {
            int index = listeners.FindIndex(l => l.Key.Equals(del));
            if (index >= 0)
                listeners.RemoveAt(index);
        }
    }

    public static void QueueEvent(CEvent evt)
    {
        if (evt == null || !s_Listeners.TryGetValue(evt.GetType(), out var listeners))
            return;
        foreach (var listener in listeners.ToArray())
            listener.Invoke(evt);
    }
}

public class CEvent { }

public class CEventPlayer_AddCoin : CEvent
{
    public float m_CoinValue;
    public bool m_NoLerp;
    public CEventPlayer_AddCoin(float coinValue, bool noLerp = false) { m_CoinValue = coinValue; m_NoLerp = noLerp; }
}

public class CEventPlayer_CardPriceChanged : CEvent
{
    public CardData m_CardData;
    public float m_Price;
    public CEventPlayer_CardPriceChanged(CardData cardData, float newPrice) { m_CardData = cardData; m_Price = newPrice; }
}

public class CEventPlayer_NewRoomUnlocked : CEvent { }

public class CEventPlayer_OnCardExpansionSelectScreenUpdated : CEvent
{
    public int m_CardExpansionTypeIndex;
}

public class CEventPlayer_OnCardRaritySelectScreenUpdated : CEvent
{
    public int m_CardRarityIndex;
    public CEventPlayer_OnCardRaritySelectScreenUpdated(int cardRarityIndex) { m_CardRarityIndex = cardRarityIndex; }
}

public class CEventPlayer_OnDayEnded : CEvent
{
    public CEventPlayer_OnDayEnded() { }
}

public class CEventPlayer_OnDayStarted : CEvent { }

public class CEventPlayer_ReduceCoin : CEvent { }

public class CEventPlayer_SetCoin : CEvent { }

public class CEventPlayer_ShopLeveledUp : CEvent
{
    public int m_ShopLevel;
}
