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
    public void EvaluateMaxCustomerCount() { }
}
