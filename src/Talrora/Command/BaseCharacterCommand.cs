/*
 * Gives character commands two helpers. GetCharacter reads character-id into characterId and looks
 * the character up, logging and returning null when it is missing. PlayPoof spawns the poof
 * particle asset at the character.
 */
using Core.AssetManager;
using Talrora.Characters;
using Talrora.GameStates.World;
using UnityEngine;

namespace Talrora.Command
{
    /// <summary>
    /// Base of the commands that act on a character (character-id).
    /// </summary>
    public abstract class BaseCharacterCommand : BaseCommand
    {
        /// <summary>
        /// Holds the id read by the latest GetCharacter call; it stays null until GetCharacter
        /// runs.
        /// </summary>
        protected string characterId;

        protected Character GetCharacter()
        {
            characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            Character character = CharacterManager.GetCharacter(characterId);
            if (character == null)
            {
                logger.Error("Unable to locate character {0}", characterId);
            }
            return character;
        }

        /// <summary>Plays the character's poof particles where the character stands.</summary>
        protected static void PlayPoof(Character character)
        {
            GameObject poof = AssetManager.Instance.Instantiate<GameObject>(Character.POOF_PARTICLE_SYSTEM_ASSET_ID);
            ParticleSystem particles = poof != null ? poof.GetComponent<ParticleSystem>() : null;
            // When the asset can't be made or has no ParticleSystem, no poof is shown.
            if (particles == null)
            {
                return;
            }

            // The poof goes to the tracking node when the character has one, otherwise to its
            // root.
            particles.transform.position = character.TrackingNode != null ? character.TrackingNode.position : character.transform.position;
            particles.Play();
        }
    }
}
