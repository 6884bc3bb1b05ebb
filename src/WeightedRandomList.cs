/*
 * Picks items at random with probability proportional to their weights. Each entry stores the
 * running total of weights up to itself, so it owns the span from the previous total to its own.
 * GetRandom scales a uniform number by the overall total and returns the first entry whose total
 * reaches it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeightedRandomList<T> where T : class
{
    System.Random rand = new System.Random();

    private struct Entry
    {
        public double accumulatedWeight;
        private T _value;

        public T Item
        {
            get { return _value; }
            set
            {
                if (this._value != value)
                {
                    this._value = value;
                }
            }

        }
      
    }

    private double accumulatedWeight;
    
    private List<Entry> entries = new List<Entry>();

    public void Clear()
    {
        entries.Clear();
        accumulatedWeight = 0;
    }

    public void AddEntry(T item, double weight)
    {
        accumulatedWeight += weight;
        entries.Add(new Entry { Item = item, accumulatedWeight = accumulatedWeight });
    }

    public void RemoveEntry(T item)
    {
        // Matches by reference and removes only the first match.
        int index = entries.FindIndex(x=> x.Item == item);
        if (index < 0)
        {
            return;
        }
        // Recovers this entry's own weight as the gap to the previous total. Example: totals 2, 5,
        // 6 with the middle removed gives weight 3, leaving totals 2 and 3.
        double weight = entries[index].accumulatedWeight - (index > 0 ? entries[index - 1].accumulatedWeight : 0);
        entries.RemoveAt(index);
        for (int i = index; i < entries.Count; i++)
        {
            Entry entry = entries[i];
            entry.accumulatedWeight -= weight;
            entries[i] = entry;
        }
        accumulatedWeight -= weight;
    }

    public T GetRandom()
    {
        double r = rand.NextDouble() * accumulatedWeight;

        foreach (Entry entry in entries)
        {
            if (entry.accumulatedWeight >= r)
            {
                return entry.Item;
            }
        }
        // An empty list ends up here and returns null.
        return null;
    }
}
