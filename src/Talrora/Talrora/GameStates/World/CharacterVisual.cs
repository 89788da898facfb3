/*
 * Declares an empty MonoBehaviour with no fields or methods, so attaching it adds no behavior.
 */
using Core;
using Core.AssetManager;
using gs;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.GameStates.World.UI;
using Talrora.Managers;
using Talrora.Misc;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class CharacterVisual : MonoBehaviour
    {
        
    }
}
