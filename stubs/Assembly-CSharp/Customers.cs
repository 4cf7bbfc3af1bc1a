// Stand-in for the game's Assembly-CSharp (the game can't be had here): Customer and CustomerManager.
using System.Collections.Generic;
using UnityEngine;

public class Customer : MonoBehaviour
{
    public InteractablePlayTable m_CurrentPlayTable;
    public List<InteractableCard3d> m_CardInBagList = new List<InteractableCard3d>();
    public List<Item> m_ItemInBagList = new List<Item>();
    public List<Item> m_ItemInHandList = new List<Item>();
    public bool IsActive() => gameObject.activeSelf;
    public CustomerTournamentData GetCustomerTournamentData() => null;
    public void DeactivateCustomer() => gameObject.SetActive(false);
}

public class CustomerManager : CSingleton<CustomerManager>
{
    public bool m_IsPlayerTrading;
    public int m_CustomerCountMax;
    public List<Customer> m_CustomerList = new List<Customer>();

    /// <summary>The customer cap from what is placed: each decoration adds its price / 20000, each object its deco bonus.</summary>
    public void EvaluateMaxCustomerCount()
    {
        ShelfManager shelfManager = CSingleton<ShelfManager>.Instance;
        float bonus = 0f;
        foreach (InteractableObject decoObject in shelfManager.m_DecoObjectList)
            bonus += InventoryBase.GetItemDecoPurchaseData(decoObject.m_DecoObjectType).price / 20000f;
        List<InteractableObject> objects = new List<InteractableObject>(shelfManager.m_InteractableObjectList);
        objects.AddRange(shelfManager.m_ShelfList);
        objects.AddRange(shelfManager.m_PlayTableList);
        foreach (InteractableObject interactableObject in objects)
            bonus += InventoryBase.GetObjectData(interactableObject.m_ObjectType).decoBonus;
        m_CustomerCountMax = Mathf.Clamp(Mathf.RoundToInt(bonus), 0, 25);
    }
}
