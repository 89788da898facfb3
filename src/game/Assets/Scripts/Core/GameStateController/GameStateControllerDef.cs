/*
 * Holds the serializable definition of a game flow: the state definitions, each with its outgoing
 * transitions and expected parameters, plus the transition class names the flow may use. The
 * editing methods rebuild arrays by copying, and keep the default state and cross-references
 * consistent when states or transition classes are removed. After Unity deserializes the asset,
 * OnAfterDeserialize resolves each class name to a Type with Type.GetType and fills the lookup
 * maps that InstantiateState, InstantiateTransition and GetGameStateDef read. GameStateDef
 * rebuilds its own transition map the same way. The parameter definition turns string defaults
 * into typed values for the supported data types.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Defines a complete game flow.
    /// </summary>
    [CreateAssetMenu]
    public class GameStateControllerDef : ScriptableObject, ISerializationCallbackReceiver
    {
        /******************************************
         * INSTANCE PROPERTIES
         ******************************************/

        /// <summary>
        /// The state to automatically load upon starting the gsc. This can be overridden.
        /// </summary>
        public string DefaultState = string.Empty;

        /// <summary>
        /// Defines the states and there transitions.
        /// </summary>
        public GameStateDef[] GameStateDefs = new GameStateDef[0];

        /// <summary>
        /// These names are resolved with Type.GetType after deserialization, so each must name a
        /// type that Type.GetType can find and that casts to BaseGameStateTransition; the list
        /// starts with the default transition.
        /// </summary>
        public string[] AvailableTransitionClassNames = new string[] {
            "DefaultGameStateTransition"
        };

        /// <summary>
        /// Reset to true at the start of each OnAfterDeserialize and cleared by the first failed
        /// check; read through IsValid.
        /// </summary>
        [NonSerialized]
        private bool isValid = true;

        /// <summary>
        /// Filled only in OnAfterDeserialize; the editing methods change the arrays but not these
        /// maps, so lookups reflect the data as last deserialized.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, GameStateDef> gameStateDefMap = new Dictionary<string, GameStateDef>();

        /// <summary>
        /// Class name to Type, read by InstantiateState; several states may share one class, so one
        /// entry can serve many states.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, Type> stateTypeMap = new Dictionary<string, Type>();

        /// <summary>
        /// Class name to Type, read by InstantiateTransition.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, Type> transitionTypeMap = new Dictionary<string, Type>();

        /******************************************
         * INSTANCE METHODS
         *******************************************/

        public void AddState(string name, string stateClassName, string assetKey, string anchorPath, bool cachePrefab) {
            // Grows the array by one and appends the new definition; no check is made for an
            // existing state with the same name.
            GameStateDef[] stateDefs = new GameStateDef[GameStateDefs.Length + 1];
            Array.Copy(GameStateDefs, stateDefs, GameStateDefs.Length);
            stateDefs[stateDefs.Length - 1] = new GameStateDef(name, stateClassName, assetKey, anchorPath, cachePrefab);
            GameStateDefs = stateDefs;
            // Re-checks the default, so adding the first state to an empty flow makes that state
            // the default.
            UpdateDefaultState();
        }



        public void RemoveState(string name) {
            // An unknown name leaves the states, transitions and default untouched.
            if (!ContainsState(name)) {
                return;
            }

            // Copies every state except the removed one, shifting later entries down by the number
            // skipped so far; e.g. removing B from [A, B, C] writes A to slot 0 and C to slot 1.
            GameStateDef[] stateDefs = new GameStateDef[GameStateDefs.Length - 1];
            int remove = 0;
            for (int i = 0; i < GameStateDefs.Length; ++i) {
                if (GameStateDefs[i].Name == name) {
                    ++remove;
                    continue;
                }
                stateDefs[i - remove] = GameStateDefs[i];
            }
            GameStateDefs = stateDefs;

            // Drops each remaining state's transition to the removed state, so no transition
            // targets a state that no longer exists.
            foreach (GameStateDef stateDef in GameStateDefs) {
                stateDef.RemoveTransition(name);
            }

            // If the removed state was the default, the default moves to the first remaining
            // state, or to empty when none remain.
            UpdateDefaultState();
        }

        /// <summary>
        /// Keeps DefaultState naming an existing state: null becomes empty, a name that matches a
        /// state is kept, otherwise the first state's name is used. E.g. default C with states [A,
        /// B] becomes A; with no states it becomes empty.
        /// </summary>
        private void UpdateDefaultState() {
            if (DefaultState == null) {
                DefaultState = string.Empty;
            }

            foreach (GameStateDef stateDef in GameStateDefs) {
                if (stateDef.Name == DefaultState) {
                    return;
                }
            }

            DefaultState = string.Empty;
            if (GameStateDefs.Length > 0) {
                DefaultState = GameStateDefs[0].Name;
            }
        }

        /// <summary>
        /// Appends the class name as given; OnAfterDeserialize later resolves it to a Type.
        /// </summary>
        public void AddTransition(string className) {
            string[] transitions = new string[AvailableTransitionClassNames.Length + 1];
            Array.Copy(AvailableTransitionClassNames, transitions, AvailableTransitionClassNames.Length);
            transitions[transitions.Length - 1] = className;
            AvailableTransitionClassNames = transitions;
        }

        /// <summary>
        /// Removes an available transition and all transitions connected to it.
        /// </summary>
        public void RemoveAvailableTransition(string className) {
            // An unlisted class name leaves the list and every state's transitions untouched.
            if (Array.IndexOf(AvailableTransitionClassNames, className) == -1) {
                return;
            }

            // Rebuilds the list without the removed name, using the same shifting copy as
            // RemoveState.
            string[] transitions = new string[AvailableTransitionClassNames.Length - 1];
            int remove = 0;
            for (int i = 0; i < AvailableTransitionClassNames.Length; ++i) {
                if (AvailableTransitionClassNames[i] == className) {
                    ++remove;
                    continue;
                }
                transitions[i - remove] = AvailableTransitionClassNames[i];
            }
            AvailableTransitionClassNames = transitions;

            // Matching transitions are collected first so the new array can be sized once.
            // removeList.IndexOf compares by reference, because GameStateTransitionDef does not
            // override Equals.
            foreach (GameStateDef stateDef in GameStateDefs) {
                // Remove all transitions of that specific type
                List<GameStateTransitionDef> removeList = new List<GameStateTransitionDef>();
                foreach (GameStateTransitionDef transitionDef in stateDef.Transitions) {
                    if (transitionDef.ClassName == className) {
                        removeList.Add(transitionDef);
                    }
                }

                // If we have transitions to remove
                if (removeList.Count > 0) {
                    // The new length is the old length minus the matches; e.g. three transitions
                    // with one match give an array of two.
                    GameStateTransitionDef[] newTransitions = new GameStateTransitionDef[stateDef.Transitions.Length - removeList.Count];
                    // The counter is shared with the outer removal and must restart at zero for
                    // each state.
                    remove = 0;
                    for (int j = 0; j < stateDef.Transitions.Length; ++j) {
                        if (removeList.IndexOf(stateDef.Transitions[j]) != -1) {
                            ++remove;
                            continue;
                        }
                        newTransitions[j - remove] = stateDef.Transitions[j];
                    }
                    stateDef.Transitions = newTransitions;
                }

            }
        }

        /// <summary>
        /// Returns true if a state with the given name exists in the GameStateDefs list.
        /// </summary>
        public bool ContainsState(string stateName) {
            // Scans the array directly, so unlike the name map it reflects edits made since the
            // last deserialization.
            for (int i = 0; i < GameStateDefs.Length; ++i) {
                if (GameStateDefs[i].Name == stateName) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a new state through its parameterless constructor; returns null for a class name
        /// not present in the type map.
        /// </summary>
        public BaseGameState InstantiateState(string stateClassName)
        {
            Type type;
            if (!stateTypeMap.TryGetValue(stateClassName, out type))
            {
                return null;
            }

            return (BaseGameState)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Same as InstantiateState, but for transition classes listed in
        /// AvailableTransitionClassNames.
        /// </summary>
        public BaseGameStateTransition InstantiateTransition(string transitionClassName)
        {
            Type type;
            if (!transitionTypeMap.TryGetValue(transitionClassName, out type))
            {
                return null;
            }

            return (BaseGameStateTransition)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Looks up the definition by name in the map built in OnAfterDeserialize; returns null
        /// when the name is unknown.
        /// </summary>
        public GameStateDef GetGameStateDef(string stateName)
        {
            GameStateDef def;
            if (!gameStateDefMap.TryGetValue(stateName, out def))
            {
                return null;
            }

            return def;
        }

        /// <summary>
        /// Returns true if the definition passed validation after deserialization.
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
        }

        /// <summary>
        /// Nothing needs preparing before serialization: the lookup maps are NonSerialized and are
        /// rebuilt after deserialization.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }

        // Used to verify that there are states and transitions (we have logic dependant on these two things existing).
        public void OnAfterDeserialize()
        {
            // Assumes validity until a check fails. Each failure logs, clears the flag and returns
            // at once, so the maps may hold only the entries processed before the failure.
            isValid = true;

            // A missing default fails validation before the state list is examined.
            if (string.IsNullOrEmpty(DefaultState))
            {
                Logger.LogError("GameStateControllerDef - there is no default state set.");
                isValid = false;
                return;
            }

            if (GameStateDefs == null || GameStateDefs.Length == 0)
            {
                Logger.LogError("GameStateControllerDef - there are no game states.");
                isValid = false;
                return;
            }

            // Both maps are cleared first, so repeated deserialization does not add the same keys
            // twice.
            stateTypeMap.Clear();
            gameStateDefMap.Clear();
            foreach (GameStateDef stateDef in GameStateDefs)
            {
                // Type.GetType with a name that is not assembly-qualified searches only the
                // calling assembly and the core library.
                Type stateType = Type.GetType(stateDef.StateClassName);
                if (stateType == null)
                {
                    Logger.LogError("GameStateControllerDef - state class: " + stateDef.StateClassName + " is invalid.");
                    isValid = false;
                    return;
                }

                // Creating a throwaway instance checks that the type has a usable parameterless
                // constructor and is a BaseGameState; the instance is then discarded.
                BaseGameState gameState = (BaseGameState)Activator.CreateInstance(stateType);
                if (gameState == null)
                {
                    Logger.LogError("GameStateControllerDef - state class: " + stateDef.StateClassName + " is invalid.");
                    isValid = false;
                    return;
                }

                // Several states may share one class, so only the first mapping per class name is
                // stored.
                if (!stateTypeMap.ContainsKey(stateDef.StateClassName))
                {
                    stateTypeMap.Add(stateDef.StateClassName, stateType);
                }

                // State names serve as unique keys; a repeated name makes Dictionary.Add throw
                // during deserialization.
                gameStateDefMap.Add(stateDef.Name, stateDef);
            }

            // Transition classes are checked the same way as state classes, constructing one
            // instance of each.
            transitionTypeMap.Clear();
            foreach (string className in AvailableTransitionClassNames)
            {
                Type transitionType = Type.GetType(className);
                if (transitionType == null)
                {
                    Logger.LogError("GameStateControllerDef - transition type: " + className + " is invalid.");
                    isValid = false;
                    return;
                }

                BaseGameStateTransition transition = (BaseGameStateTransition)Activator.CreateInstance(transitionType);
                if (transition == null)
                {
                    Logger.LogError("GameStateControllerDef - transition type: " + className + " is invalid.");
                    isValid = false;
                    return;
                }

                transitionTypeMap.Add(className, transitionType);
            }
        }
    }



    /// <summary>
    /// A state has states it can switch to (transitions) and required parameters (additional data to create a state for)
    /// </summary>
    [Serializable]
    public class GameStateDef : ISerializationCallbackReceiver
    {
        /******************************************
         * INSTANCE PROPERTIES
         ******************************************/

        public string Name;
        public string StateClassName;

        /// <summary>
        /// Used to determine if prefab instance should be saved between state machine session. TRUE - state container will not be destroyed and hit and cached.
        /// </summary>
        public bool CachePrefab;

        /// <summary>
        /// This is the prefab linked to this state.
        /// </summary>
        public string AssetKey;

        /// <summary>
        /// This is the path of the anchor which the state's prefab will be attached. NULL if prefab is removed.
        /// </summary>
        public string AnchorPath;

        /// <summary>
        /// Definitions laying out state transitions.
        /// </summary>
        public GameStateTransitionDef[] Transitions;

        /// <summary>
        /// These are the required parameters to transition into this state. A transition or the step before must have this defined and set.
        /// Only applicable for this serialized state.
        /// </summary>
        public GameStateExpectedParameterDef[] ExpectedParameters;

        /// <summary>
        /// Rebuilt only in OnAfterDeserialize, so AddTransition and RemoveTransition change the
        /// Transitions array without affecting GetTransition until the next deserialization.
        /// </summary>
        [NonSerialized] 
        private Dictionary<string, GameStateTransitionDef> transitionMap = new Dictionary<string, GameStateTransitionDef>();

        /******************************************
         * INSTANCE METHODS
         ******************************************/

        public GameStateDef()
        {
        }

        /// <summary>
        /// Starts with empty transition and parameter arrays, because the editing methods read
        /// their Length when copying.
        /// </summary>
        public GameStateDef(string name, string stateClassName, string assetKey, string anchorPath, bool cachePrefab)
        {
            Name = name;
            StateClassName = stateClassName;
            AssetKey = assetKey;
            AnchorPath = anchorPath;
            CachePrefab = cachePrefab;
            Transitions = new GameStateTransitionDef[0];
            ExpectedParameters = new GameStateExpectedParameterDef[0];
        }

        public void OnBeforeSerialize()
        {
        }

        // Rebuilds the transition lookup map from the serialized transitions.
        public void OnAfterDeserialize()
        {
            // Keyed on the target state name, so each state may hold at most one transition per
            // target; a repeated target makes Add throw.
            transitionMap.Clear();
            if (Transitions != null)
            {
                for (int i = 0; i < Transitions.Length; i++)
                {
                    transitionMap.Add(Transitions[i].StateName, Transitions[i]);
                }
            }
        }

        /// <summary>
        /// Returns the transition to the named target state, or null when this state has none.
        /// </summary>
        public GameStateTransitionDef GetTransition(string stateName)
        {
            GameStateTransitionDef transitionDef;
            if (!transitionMap.TryGetValue(stateName, out transitionDef))
            {
                return null;
            }

            return transitionDef;
        }

        /// <summary>
        /// Appends without checking for an existing transition to the same state.
        /// </summary>
        public void AddTransition(string stateName, string transitionName)
        {
            GameStateTransitionDef[] transitions = new GameStateTransitionDef[Transitions.Length + 1];
            Array.Copy(Transitions, transitions, Transitions.Length);
            transitions[transitions.Length - 1] = new GameStateTransitionDef(stateName, transitionName);
            Transitions = transitions;
        }

        /// <summary>
        /// Removes only the first transition targeting stateName; when nothing matches, the array
        /// is left unchanged.
        /// </summary>
        public void RemoveTransition(string stateName)
        {
            int removeIndex = -1;
            for (int i = 0; i < Transitions.Length; ++i)
            {
                if (Transitions[i].StateName == stateName)
                {
                    removeIndex = i;
                    break;
                }
            }

            if (removeIndex == -1)
            {
                return;
            }

            // Copies every entry except the one at removeIndex; e.g. removing index 1 of [X, Y, Z]
            // gives [X, Z].
            GameStateTransitionDef[] transitions = new GameStateTransitionDef[Transitions.Length - 1];
            int remove = 0;
            for (int i = 0; i < Transitions.Length; ++i)
            {
                if (i == removeIndex)
                {
                    remove++;
                    continue;
                }
                transitions[i - remove] = Transitions[i];
            }
            Transitions = transitions;
        }

        /// <summary>
        /// Appends a parameter without checking whether the key is already present.
        /// </summary>
        public void AddExpectedParam(string key, GameStateExpectedParameterDef.ParameterDataTypes type, bool required, string defaultValue)
        {
            GameStateExpectedParameterDef[] newExpectedParams = new GameStateExpectedParameterDef[ExpectedParameters.Length + 1];
            Array.Copy(ExpectedParameters, newExpectedParams, ExpectedParameters.Length);
            newExpectedParams[newExpectedParams.Length - 1] = new GameStateExpectedParameterDef(key, type, required, defaultValue);
            ExpectedParameters = newExpectedParams;
        }

        /// <summary>
        /// Removes the first parameter with this key, whether or not it is required; an unknown key
        /// changes nothing.
        /// </summary>
        public void RemoveRequiredParam(string key)
        {
            int removeIndex = -1;
            for (int i = 0; i < ExpectedParameters.Length; ++i)
            {
                if (ExpectedParameters[i].Key == key)
                {
                    removeIndex = i;
                    break;
                }
            }

            if (removeIndex == -1)
            {
                return;
            }

            GameStateExpectedParameterDef[] newExpectedParams = new GameStateExpectedParameterDef[ExpectedParameters.Length - 1];
            int remove = 0;
            for (int i = 0; i < ExpectedParameters.Length; ++i)
            {
                if (i == removeIndex)
                {
                    remove++;
                    continue;
                }
                newExpectedParams[i - remove] = ExpectedParameters[i];
            }
            ExpectedParameters = newExpectedParams;
        }
    }


    /// <summary>
    /// The definition of transition between states.
    /// </summary>
    [Serializable]
    public class GameStateTransitionDef
    {
        /// <summary>
        /// The name of the state we can transition to.
        /// </summary>
        public string StateName;

        /// <summary>
        /// Class name of custom transition type.
        /// </summary>
        public string ClassName;

        public GameStateTransitionDef()
        {
        }

        public GameStateTransitionDef(string stateName, string className)
        {
            StateName = stateName;
            ClassName = className;
        }
    }



    /// <summary>
    /// Defines an expected state parameter.
    /// </summary>
    [Serializable]
    public class GameStateExpectedParameterDef
    {
        /// <summary>
        /// What data types we can support (everything will be boxed and casted)
        /// </summary>
        public enum ParameterDataTypes
        {
            Integer,
            Boolean,
            String,
            Float,
            Object
        }

        /// <summary>
        /// Key to set and get parameters in a property container.
        /// </summary>
        public string Key;

        /// <summary>
        /// Type info (to boxing and casting).
        /// </summary>
        public ParameterDataTypes Type;

        /// <summary>
        /// Default value to use if this parameter is not required and not passed in on state enter.
        /// </summary>
        public string DefaultValue;

        /// <summary>
        /// True if this parameter is required, otherwise default value will be used (in above member).
        /// </summary>
        public bool Required;

        /// <summary>
        /// Converts DefaultValue only after ValidateDefault accepts it, so the Parse calls never
        /// see text they would reject. E.g. Integer with "42" gives a boxed 42, while Integer with
        /// "4x", or any Object parameter, gives null.
        /// </summary>
        public object DefaultValueObject
        {
            get {
                if (ValidateDefault(Type, DefaultValue)) {
                    return UnsafeCastDefaultValue(Type, DefaultValue);
                }
                return null;
            }
        }

        /// <summary>
        /// Checks the exact runtime type of a supplied value: a boxed double fails Float and a
        /// boxed long fails Integer. Null fails for every type, including Object.
        /// </summary>
        public static bool ValidateType(ParameterDataTypes type, object value) {
            if (value == null) {
                return false;
            }

            switch (type) {
                case ParameterDataTypes.Integer:
                    return value is int;

                case ParameterDataTypes.Boolean:
                    return value is bool;

                case ParameterDataTypes.String:
                    return value is string;

                case ParameterDataTypes.Float:
                    return value is float;

                case ParameterDataTypes.Object:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reports whether the string default converts to the type. Null is rejected, and empty
        /// text is accepted only for String. Object has no case and falls through to false, so an
        /// Object parameter never has a usable default.
        /// </summary>
        public static bool ValidateDefault(ParameterDataTypes type, string value) {
            if (value == null) {
                return false;
            }

            // Only allow certain data types to have empty strings
            if (string.IsNullOrEmpty(value) && type != ParameterDataTypes.String) {
                return false;
            }

            switch (type) {
                case ParameterDataTypes.Integer:
                    int intVal;
                    return int.TryParse(value, out intVal);

                case ParameterDataTypes.Boolean:
                    bool boolVal;
                    // bool.TryParse accepts only "true" or "false", ignoring case and surrounding
                    // whitespace.
                    return bool.TryParse(value, out boolVal);

                case ParameterDataTypes.String:
                    return true;

                case ParameterDataTypes.Float:
                    float floatVal;
                    // Parsing uses the current culture's number format.
                    return float.TryParse(value, out floatVal);
            }
            return false;
        }

        /// <summary>
        /// Parses without checking, so malformed text throws a FormatException; DefaultValueObject
        /// calls ValidateDefault first. Object and any unlisted type return null.
        /// </summary>
        public static object UnsafeCastDefaultValue(ParameterDataTypes type, string value) {
            if (value == null) {
                return null;
            }

            switch (type) {
                case ParameterDataTypes.Integer:
                    return int.Parse(value);

                case ParameterDataTypes.Boolean:
                    return bool.Parse(value);

                case ParameterDataTypes.String:
                    return value;

                case ParameterDataTypes.Float:
                    return float.Parse(value);
            }
            return null;
        }

        public GameStateExpectedParameterDef()
        {
        }

        public GameStateExpectedParameterDef(string key, ParameterDataTypes type, bool required, string defaultValue)
        {
            Key = key;
            Type = type;
            DefaultValue = defaultValue;
            Required = required;
        }
    }
}
