/*
 * Holds a process-wide map from string keys to string values, each with a declared value type.
 * Init loads the map from a save file in the persistent data path, or from the bundled
 * "Data/GameDataStates" text asset when no save exists. Every setter creates or updates an entry,
 * invokes ValueChangedCallback and then rewrites the whole save file. Values stay strings;
 * AddDeltaValue parses them back to do arithmetic, and CompareValue hands them to ComparisonUtils.
 * Because all state is static, Dispose must run before a second Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;

namespace Core
{
    public class GameDataStateManager
    {
        public const string OP_EQ = "==";
        public const string OP_GT = ">";
        public const string OP_LT = "<";
        public const string OP_GTE = ">=";
        public const string OP_LTE = "<=";
        public const string OP_NE = "!=";

        /// <summary>
        /// Invoked with no arguments after every write and before the save. Listeners must call
        /// GetValue to learn what changed.
        /// </summary>
        public static Action ValueChangedCallback;

        private static bool initialized = false;
        /// <summary>
        /// Keyed by GameDataStateModel.Key and shared by every caller in the process.
        /// </summary>
        private static Dictionary<string, GameDataStateModel> gameDataStateModelMap = new Dictionary<string, GameDataStateModel>();

        #region Public methods
        
        /// <summary>
        /// Initialize the game data states from attempting to use the last save data
        /// and fall back to static data in json file.
        /// </summary>
        public static void Init()
        {
            string json;
            // Try to use dynamic data, init from saved game data states
            if (File.Exists(SavePath))
            {
                json = File.ReadAllText(SavePath);
            }
            else // Default fallback to the static intial game data states
            {
                json = Resources.Load<TextAsset>("Data/GameDataStates").text;
            }

            JSONObject jsonObject = new JSONObject(json);
            Init(jsonObject);
        }
        
        /// <summary>
        /// Initialize from an explicitly given json
        /// Usually from previous backups and testing.
        /// </summary>
        /// <param name="srcJson"></param>
        public static void Init(JSONObject srcJson)
        {
            if (srcJson == null)
            {
                // Returns without marking the manager initialized.
                return;
            }

            if (srcJson.HasField("game_data_states"))
            {
                if (srcJson.GetField("game_data_states").list != null)
                {
                    foreach (JSONObject dataStateJson in srcJson.GetField("game_data_states").list)
                    {
                        GameDataStateModel dataState = new GameDataStateModel();
                        dataState.Deserialize(dataStateJson);

                        // Dictionary.Add throws ArgumentException on a duplicate key. That happens
                        // for repeated keys in the JSON, or on a second Init without Dispose,
                        // because the map is not cleared here.
                        gameDataStateModelMap.Add(dataState.Key, dataState);
                    }
                }
            }

            // Set even when "game_data_states" is missing or not a list, so Initialized means Init
            // ran, not that any data loaded.
            initialized = true;
        }
        
        /// <summary>
        /// Clear out the current states.
        /// </summary>
        public static void Dispose()
        {
            // Only empties the map. Initialized keeps its current value.
            gameDataStateModelMap.Clear();
        }

        /// <summary>
        /// Transforms the data states into a JSON file.
        /// </summary>
        /// <returns></returns>
        public static JSONObject Serialize()
        {
            JSONObject dataStatesObject = new JSONObject();

            JSONObject dataStatesArray = new JSONObject();
            // Produces {"game_data_states":[{"key":..,"value":..,"value_type":..},...]}, which is
            // the shape Init(JSONObject) reads back.
            dataStatesObject.AddField("game_data_states", dataStatesArray);

            foreach (var item in gameDataStateModelMap)
            {
                dataStatesArray.Add(item.Value.Serialize());
            }

            return dataStatesObject;
        }

        /// <summary>
        /// Check if a key exists in current data state cache.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool KeyExists(string key)
        {
            return gameDataStateModelMap.ContainsKey(key);
        }

        private static GameDataStateModel GetDataStateModel(string key)
        {
            if(!KeyExists(key))
            {
                return null;
            }

            return gameDataStateModelMap[key];
        }

        private static GameDataStateModel GetDataStateModel(string key, Type requiredType)
        {
            if (!KeyExists(key))
            {
                return null;
            }

            GameDataStateModel model = gameDataStateModelMap[key];
            // Returns null for a missing key and for a type mismatch alike. For example,
            // AddDeltaValue(key, 1.0f) on an int-typed key does nothing.
            if(model.ValueType != requiredType)
            {
                return null;
            }

            return model;
        }
        
        /// <summary>
        /// A new key takes valueType. An existing key only gets its Value replaced and keeps its
        /// first type. So after SetValue("k", 5), a later SetValue("k", "abc") stores "abc" with
        /// type int.
        /// </summary>
        private static void SetValueInternal(string key, string value, Type valueType)
        {
            if (!KeyExists(key))
            {
                GameDataStateModel model = new GameDataStateModel(key, value, valueType);
                gameDataStateModelMap.Add(key, model);
            }
            else
            {
                gameDataStateModelMap[key].Value = value;
            }

            if (ValueChangedCallback != null)
            {
                ValueChangedCallback();
            }

            // Rewrites the full file on every single change.
            Save();
        }

        public static void SetValue(string key, string value)
        {
            SetValueInternal(key, value, typeof(string));
        }

        public static void SetValue(string key, int value)
        {
            SetValueInternal(key, value.ToString(), typeof(int));
        }

        public static void SetValue(string key, float value)
        {
            SetValueInternal(key, value.ToString(), typeof(float));
        }

        public static void SetValue(string key, bool value)
        {
            // bool.ToString yields "True" or "False".
            SetValueInternal(key, value.ToString(), typeof(bool));
        }
        
        public static void SetValue(string key, string value, string type)
        {
            // Int32.Parse, float.Parse and bool.Parse throw FormatException on unparsable text.
            // The type names must match exactly, in lowercase.
            switch(type)
            {
                case "int":
                    SetValue(key, Int32.Parse(value));
                    break;
                case "float":
                    SetValue(key, float.Parse(value));
                    break;
                case "bool":
                    SetValue(key, bool.Parse(value));
                    break;
                case "string":
                    SetValue(key, value);
                    break;
                default:
                    break;
            }

            // This runs even after a typed branch, so for "int", "float" and "bool" the callback
            // and Save fire twice. The entry keeps the type set by the first write. Unknown type
            // names fall through to create a string-typed entry.
            SetValueInternal(key, value, typeof(string));
        }

        public static void AddDeltaValue(string key, int value)
        {
            var model = GetDataStateModel(key, typeof(Int32));
            if (model == null)
            {
                return;
            }

            // Stored "7" with delta 3 saves "10". The sum runs unchecked, so it wraps on Int32
            // overflow.
            int intVal = Int32.Parse(model.Value);
            intVal += value;
            SetValue(key, intVal);
        }

        public static void AddDeltaValue(string key, float value)
        {
            var model = GetDataStateModel(key, typeof(float));
            if (model == null)
            {
                return;
            }

            float floatVal = float.Parse(model.Value);
            floatVal += value;
            SetValue(key, floatVal);
        }

        /// <summary>
        /// Returns false for a missing key whatever the operator. The comparison uses the caller's
        /// valueType, not the type stored in the model.
        /// </summary>
        public static bool CompareValue(string key, string value, string valueType, string comparisonOp)
        {
            GameDataStateModel model = GetDataStateModel(key);
            if(model == null)
            {
                return false;
            }

            return ComparisonUtils.CompareValues(model.Value, comparisonOp, value, valueType);
        }

        public static string GetValue(string key)
        {
            GameDataStateModel model = GetDataStateModel(key);
            if (model == null)
            {
                // Null means the key is absent. An empty string can be a real stored value.
                return null;
            }

            return model.Value;
        }

        /// <summary>
        /// Returns the same JSON that Save writes, pretty-printed by default.
        /// </summary>
        public static string ToString(bool prettyPrint = true)
        {
            return Serialize().ToString(prettyPrint);
        }

        #endregion

        #region Properties
        
        public static bool Initialized
        {
            get { return initialized; }
        }

        public static void Save()
        {
            // Overwrites the file synchronously. IO exceptions propagate to whichever setter
            // triggered the save.
            File.WriteAllText(SavePath, Serialize().ToString());
        }

        public static string SavePath
        {
            get
            {
                string saveFileName = "GameDataStates.json";
                string dirPath = Application.persistentDataPath;
                // Adds a slash only when one is missing. "/data/app" becomes
                // "/data/app/GameDataStates.json", and a trailing slash is not doubled.
                if (dirPath != null && dirPath != string.Empty && dirPath[dirPath.Length - 1] != '/')
                {
                    dirPath += "/";
                }
                
                return dirPath + saveFileName;
            }
        }

        #endregion

        #region Helper Classes
        /// <summary>
        /// Stores the the key=value along with the specified
        /// data type to use when comparing values.
        /// </summary>
        private class GameDataStateModel
        {
            public string Key;
            public string Value;
            public Type ValueType;

            /// <summary>
            /// Used by Init, which fills the fields through Deserialize.
            /// </summary>
            public GameDataStateModel()
            {

            }

            public GameDataStateModel(string key, string value, Type valueType)
            {
                Key = key;
                Value = value;
                ValueType = valueType;
            }

            public void Deserialize(JSONObject json)
            {
                Key = JSONUtils.String(json, "key", string.Empty);
                Value = JSONUtils.String(json, "value", string.Empty);
                // A missing field becomes an empty string, and the type comes from TypeUtils.
                // Serialize writes the type through TypeUtils.GetTypeString, so the pair must
                // round-trip.
                ValueType = TypeUtils.GetType(JSONUtils.String(json, "value_type", string.Empty));
            }

            public JSONObject Serialize()
            {
                JSONObject json = new JSONObject();
                json.AddField("key", Key);
                json.AddField("value", Value);
                json.AddField("value_type", TypeUtils.GetTypeString(ValueType));

                return json;
            }
        }

        #endregion
    }
}
