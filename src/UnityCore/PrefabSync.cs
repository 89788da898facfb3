using UnityEngine;

namespace Core {
  /// <summary>
  /// Holds only a serialized Transform reference and has no behaviour of its own.
  /// </summary>
  public class PrefabSync : MonoBehaviour {
    public Transform SyncPrefab; 
  }
}
