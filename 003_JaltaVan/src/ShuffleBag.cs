/*
 * Hands out the items of a list in random order without repeats: every item comes out once before
 * the bag is refilled and shuffled again.
 */
using System.Collections.Generic;

public class ShuffleBag<T>
{
    private readonly T[] m_Items;
    private readonly List<T> m_Bag = new List<T>();

    public ShuffleBag(T[] lItems)
    {
        m_Items = lItems ?? new T[0];
    }

    public T Next()
    {
        if (m_Items.Length == 0)
        {
            return default(T);
        }
        if (m_Bag.Count == 0)
        {
            m_Bag.AddRange(m_Items);
            Random_Shuffle.Shuffle(m_Bag);
        }
        int lLast = m_Bag.Count - 1;
        T lItem = m_Bag[lLast];
        m_Bag.RemoveAt(lLast);
        return lItem;
    }
}
