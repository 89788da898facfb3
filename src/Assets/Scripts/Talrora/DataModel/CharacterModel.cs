/*
 * Exposes a character's state name and marker id. Both are read straight from its state dictionary
 * on each access rather than cached. Each setter writes only when the value differs and then
 * raises its own event, so listeners already see the stored value. The config path is
 * characters.<id>.
 */
using System;
using System.Collections.Generic;
using Core;
using gs.data;

namespace Talrora.DataModel
{
    public class CharacterModel : BaseModel
    {
        public const string CHARACTER_ID_KEY = "id";
        public const string CONFIG_PATH = "characters";
        public const string CHARACTER_STATE_KEY = "state";
        public const string MARKER_KEY = "marker";
        public const string DEFAULT_STATE = "Idle";
        public string CharacterId { get; private set; }
        /// <summary>
        /// Events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler CharacterStateChanged = (sender, e) => { };
        public event EventHandler MarkerIdChanged = (sender, e) => { };

        public CharacterModel(string id, IDictionary<string, object> stateData)
        {
            CharacterId = id;
            this.stateData = stateData;
            fullConfigPath = CONFIG_PATH + "." + id;
        }

        public string CharacterState
        {
            get
            {
                // A missing state reads as Idle.
                return Data.Opt<string>(State, CHARACTER_STATE_KEY, DEFAULT_STATE);
            }

            set
            {
                if (value != CharacterState)
                {
                    // DEFAULT_STATE.Equals is passed as the predicate, so that predicate matches
                    // exactly the value Idle.
                    SetStateProperty(CHARACTER_STATE_KEY, value, DEFAULT_STATE.Equals);
                    CharacterStateChanged(this, System.EventArgs.Empty);
                }
            }
        }

        public string MarkerId
        {
            get
            {
                return Data.Opt<string>(State, MARKER_KEY, null);
            }

            set
            {
                if (value != MarkerId)
                {
                    SetStateProperty(MARKER_KEY, value, string.IsNullOrEmpty);
                    MarkerIdChanged(this, System.EventArgs.Empty);
                }
            }
        }
    }
}
