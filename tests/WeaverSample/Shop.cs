using System.Collections.Generic;

/// <summary>
/// Holds list fields the way the game's classes do (global namespace, so "Shop.field" keys).
/// The weaver tests include m_Counts, s_Names and m_Stock, and leave m_Plain out.
/// </summary>
public class Shop
{
    public List<int> m_Counts = new List<int> { 1, 2, 3 };
    public static List<string> s_Names = new List<string> { "a", "b" };
    public List<int> m_Stock = new List<int> { 4, 5 };
    public List<int> m_Plain = new List<int> { 1, 2, 3 };

    public int CountCounts() => m_Counts.Count;

    public int GetCount(int index) => m_Counts[index];

    public void SetCount(int index, int value) => m_Counts[index] = value;

    public void AddCount(int value) => m_Counts.Add(value);

    public int CountsCapacity() => m_Counts.Capacity;

    public static bool HasName(string name) => s_Names.Contains(name);

    public int SumStock()
    {
        var stock = m_Stock;
        int sum = 0;
        for (int i = 0; i < stock.Count; i++)
            sum += stock[i];
        return sum;
    }

    public int PlainCount() => m_Plain.Count;

    public int GetPlain(int index) => m_Plain[index];
}
