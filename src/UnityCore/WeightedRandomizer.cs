/*
 * Holds value and weight pairs with a running total, and returns a value with probability
 * proportional to its weight by walking cumulative sums.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Core {
  public class WeightedRandomizer<T> {
    public struct WeightedEntry {
      public WeightedEntry(T value, float weight) {
	Value = value;
	Weight = weight;
      }

      public T Value;
      public float Weight;
    }

    private float totalWeight = 0.0f; 
    private List<WeightedEntry> weightedEntries = new List<WeightedEntry>();
    
    public void AddEntry(T value, float weight) {
      weightedEntries.Add(new WeightedEntry(value, weight));
      totalWeight += weight; 
    }

    public void ClearEntries() {
      weightedEntries.Clear();
      totalWeight = 0.0f;
    }

    /// <summary>
    /// Gets a random element based on the weight added to it.
    /// </summary>
    /// <returns>
    /// The random element.
    /// </returns>
    public T GetRandomEntry() {
      float random = Random.Range(0.0f, totalWeight); 
      float byteCount = 0.0f;

      for(int i = 0; i < weightedEntries.Count; i++) {
	byteCount += weightedEntries[i].Weight; 
	// Weights 1 and 3 give a total of 4. A draw of 2.5 passes 1, reaches 4 and returns the second
	// value. With no entries the loop is skipped and default(T) is returned.
	if(byteCount >= random) return weightedEntries[i].Value; 
      }

      return default(T); 
    }
  }
}
