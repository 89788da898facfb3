/*
 * Behaviour whose Start and Update bodies are empty, so it has no runtime effect.
 */
using UnityEngine;

public class BuildingDestination : MonoBehaviour {

    void Start() {
    }
	
	void Update () {
	}
}
