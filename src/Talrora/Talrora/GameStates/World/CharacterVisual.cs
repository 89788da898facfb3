using Core;
using Core.AssetManager;
using gs;
using gs.common;
using Talrora.Characters;
using Talrora.Characters.Audio;
using Talrora.Characters.Chat;
using Talrora.DataModel;
using Talrora.GameStates.World.UI;
using Talrora.Input;
using Talrora.Managers;
using Talrora.Misc;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class CharacterVisual : MonoBehaviour
    {
        
    }
}
