/*
 * Reads one command entry from "userstatefixercommands.<id>": the command name, quest and level
 * requirements, when it should run, and a variable set of named parameters. CacheGSData fills
 * these once at construction. It turns the run location text into the RunLocations enum and
 * collects the numbered paramnameN and paramvalueN pairs into CommandData.
 */
using System.Collections.Generic;
using UnityEngine;
using Talrora.Managers;
using Core;

namespace Talrora.DataModel
{
	public class StatePatrolToolCommandDef : BaseDefinition
	{
        private string cachedCommand;
        private string cachedRequiredQuestId;
        private int cachedRequiredQuestPhase;
        private int cachedRequiredLevel;
        private Dictionary<string, object> cachedCommandData;
        /// <summary>
        /// Starts as Invalid, so a missing runlocation key leaves it Invalid; StringToEnum is also
        /// handed Invalid as its fallback.
        /// </summary>
        private RunLocations cachedRunLocation = RunLocations.Invalid;

        public const string CONFIG_PATH = "userstatefixercommands";

        private const string COMMAND_KEY = "command";
        private const string REQUIRED_QUEST_ID_KEY = "requiredquestid";
        private const string REQUIRED_QUEST_PHASE_KEY = "requiredquestphase";
        private const string REQUIRED_LEVEL_KEY = "requiredlevel";
        private const string RUN_LOCATION = "runlocation";
        private const string COMMAND_PARAM_NAME_KEY = "paramname{0}";
        private const string COMMAND_PARAM_VALUE_KEY = "paramvalue{0}";

		public StatePatrolToolCommandDef(string id) : base(id)
		{
			this.fullConfigPath = StatePatrolToolCommandDef.CONFIG_PATH + "." + id;
			CacheGSData();
		}

		protected override void CacheGSData () 
		{
            base.CacheGSData();
            TryGetConfigProperty<string>(COMMAND_KEY, out cachedCommand, true);
            TryGetConfigProperty<string>(REQUIRED_QUEST_ID_KEY, out cachedRequiredQuestId, true);
            TryGetConfigProperty<int>(REQUIRED_QUEST_PHASE_KEY, out cachedRequiredQuestPhase, true);
            TryGetConfigProperty<int>(REQUIRED_LEVEL_KEY, out cachedRequiredLevel, true);

            string location;
            if(TryGetConfigProperty<string>(RUN_LOCATION, out location, true))
            {
                cachedRunLocation = EnumUtils.StringToEnum<RunLocations>(location, RunLocations.Invalid);
            }

            // Load the command data
            int paramIndex = 1;
            // Parameter keys are numbered from 1: string.Format turns "paramname{0}" into
            // "paramname1", and into "paramname2" after the first pair is accepted.
            string paramNameKey = string.Format(COMMAND_PARAM_NAME_KEY, paramIndex);
            string paramValueKey = string.Format(COMMAND_PARAM_VALUE_KEY, paramIndex);
            string paramName;
            string paramValue;

            // The loop stops at the first number whose name or value is missing, so paramname3
            // without paramvalue3 ends loading even if pair 4 exists.
            while (
                TryGetConfigProperty<string>(paramNameKey, out paramName, true) 
                && TryGetConfigProperty<string>(paramValueKey, out paramValue, true))
            {
                // The dictionary is created only when a first pair is found, so CommandData is
                // null for commands with no parameters and callers must check for that.
                if(cachedCommandData == null)
                {
                    cachedCommandData = new Dictionary<string, object>();
                }
                // Values are stored as strings despite the object type; a repeated parameter name
                // makes Dictionary.Add throw ArgumentException.
                cachedCommandData.Add(paramName, paramValue);

                ++paramIndex;
                paramNameKey = string.Format(COMMAND_PARAM_NAME_KEY, paramIndex);
                paramValueKey = string.Format(COMMAND_PARAM_VALUE_KEY, paramIndex);
            }
		}

        public string Command
        {
            get { return cachedCommand; }
        }

        public string RequiredQuestId
        {
            get { return cachedRequiredQuestId; }
        }

        public int RequiredQuestPhase
        {
            get { return cachedRequiredQuestPhase; }
        }

        public int RequiredLevel
        {
            get { return cachedRequiredLevel; }
        }

        public Dictionary<string, object> CommandData
        {
            get { return cachedCommandData; }
        }

        public RunLocations RunLocation
        {
            get { return cachedRunLocation; }
        }

        public enum RunLocations
        {
            AfterWorldInit,
            BeforeWorldInit,
            BeforeLoadDefs,
            Invalid
        }
	}
}
