/*
 * Runs the state-fixer commands of the config that belong to a given run location. The definitions
 * are read once, in ordinal id order. Run skips any definition whose location differs or whose
 * level or quest requirement the player fails. For each remaining one it builds command data and
 * creates the command through CommandFactory. It then starts the command with AutoRunStatePatrol.
 * Completion only writes a log line.
 */
using System.Collections.Generic;
using gs.data;
using Talrora.Command;
using Talrora.DataModel;

namespace Talrora.Managers
{
	/// <summary>
	/// Runs the user-state fixer commands of the config ("userstatefixercommands") at their run location, for players
	/// whose level and quest phase meet the command's requirements. Each runs through its AutoRunStatePatrol.
	/// </summary>
	public class StatePatrolToolManager
	{
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<StatePatrolToolManager>();
		private static StatePatrolToolManager instance;

		private List<StatePatrolToolCommandDef> commandDefs;

		public static StatePatrolToolManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new StatePatrolToolManager();
				}
				return instance;
			}
		}

		public void Run(StatePatrolToolCommandDef.RunLocations runLocation, Dictionary<string, object> extraCommandData = null)
		{
			foreach (StatePatrolToolCommandDef def in CommandDefs)
			{
				if (def.RunLocation != runLocation || !MeetsRequirements(def))
				{
					continue;
				}

				// The definition's data is copied, so the keys set below never change the
				// definition itself.
				Dictionary<string, object> commandData = def.CommandData != null ? new Dictionary<string, object>(def.CommandData) : new Dictionary<string, object>();
				// The command type overwrites any type key in the definition's data, though
				// extraCommandData applied next can still replace it.
				commandData[BaseCommand.TYPE_KEY] = def.Command;
				if (extraCommandData != null)
				{
					foreach (KeyValuePair<string, object> pair in extraCommandData)
					{
						// The same extra data goes to every command that runs, and it wins over
						// keys of the same name.
						commandData[pair.Key] = pair.Value;
					}
				}

				BaseCommand command = CommandFactory.Create(def.Command, null, commandData, null, OnCommandComplete);
				if (command == null)
				{
					// A command the factory cannot create is skipped without any log entry.
					continue;
				}

				logger.Info("Running state fixer {0} ({1})", def.Id, def.Command);
				command.AutoRunStatePatrol();
			}
		}

		private List<StatePatrolToolCommandDef> CommandDefs
		{
			get
			{
				if (commandDefs == null)
				{
					commandDefs = new List<StatePatrolToolCommandDef>();
					IDictionary<string, object> config = Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, StatePatrolToolCommandDef.CONFIG_PATH, null);
					if (config != null)
					{
						List<string> ids = new List<string>(config.Keys);
						// Sorting by ordinal id fixes the run order whatever the dictionary order
						// is; note that "a10" sorts before "a2".
						ids.Sort(System.StringComparer.Ordinal);
						foreach (string id in ids)
						{
							commandDefs.Add(new StatePatrolToolCommandDef(id));
						}
					}
				}
				return commandDefs;
			}
		}

		private static bool MeetsRequirements(StatePatrolToolCommandDef def)
		{
			// A RequiredLevel of zero or less skips the level check; a level requirement with no
			// player model counts as unmet.
			if (def.RequiredLevel > 0 && (!PlayerModel.HasInstance || PlayerModel.Instance.Level < def.RequiredLevel))
			{
				return false;
			}

			// With no quest id set, only the level check applies.
			return string.IsNullOrEmpty(def.RequiredQuestId) || TalroraQuestManager.GetQuestState(def.RequiredQuestId) >= def.RequiredQuestPhase;
		}

		private static void OnCommandComplete(BaseCommand command)
		{
			logger.Info("State fixer command {0} done", command.CommandId);
		}
	}
}
