using System;
using UnityEngine;

/// <summary>
/// A sign on a decoration that reports the game events it hears. OnDayEnded takes the wrong type and
/// OnShopLevelChanged fails, as an author's mistakes would.
/// </summary>
public class ShopSign : MonoBehaviour
{
    private void OnLightsChanged(bool lightsOn) => Console.WriteLine($"ShopSign: lights on {lightsOn}");

    private void OnShopOpenChanged(bool isOpen) => Console.WriteLine($"ShopSign: shop open {isOpen}");

    private void OnDayStarted(int day) => Console.WriteLine($"ShopSign: day {day} started");

    private void OnMoneyChanged(double amount) => Console.WriteLine($"ShopSign: money {amount}");

    private void OnDayEnded(float day) => Console.WriteLine($"ShopSign: day {day} ended");

    private void OnShopLevelChanged(int shopLevel) => throw new InvalidOperationException($"no sign for level {shopLevel}");
}
