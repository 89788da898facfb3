/*
 * Gives definitions lazy access to their own section of the config and typed lookups into it.
 * Config reads the map at fullConfigPath on first use and caches it, so subclasses must set
 * fullConfigPath before anything reads Config.
 */
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel
{
	/// <summary>
	/// Config half of BaseModel: a definition read from the config at fullConfigPath.
	/// Subclasses set fullConfigPath, then call CacheGSData themselves.
	/// </summary>
	public abstract class BaseDefinition
	{
		protected string id;
		protected string fullConfigPath = string.Empty;
		private Dictionary<string, object> configData;

		protected BaseDefinition(string id)
		{
			this.id = id;
		}

		public string Id
		{
			get { return id; }
		}

		public string FullConfigPath
		{
			get { return fullConfigPath; }
		}

		public virtual Dictionary<string, object> Config
		{
			get
			{
				// The result is cached only when it is not null, so a missing section is looked up
				// again on each access.
				if (configData == null)
				{
					configData = gs.data.Data.Opt<Dictionary<string, object>>(TalroraDataManager.Config, fullConfigPath, null);
				}
				return configData;
			}
		}

		protected virtual void CacheGSData()
		{
		}

		protected bool TryGetConfigProperty<T>(string path, out T configProperty, bool useLocalConfig = true)
		{
			configProperty = default(T);

			// With useLocalConfig false, path is resolved from the config root instead of from
			// this definition's section.
			if (!useLocalConfig)
			{
				if (gs.data.Data.Has<T>(TalroraDataManager.Config, path))
				{
					configProperty = gs.data.Data.Get<T>(TalroraDataManager.Config, path);
					return true;
				}
			}
			else if (Config != null && gs.data.Data.Has<T>(Config, path))
			{
				configProperty = gs.data.Data.Get<T>(Config, path);
				return true;
			}

			return false;
		}
	}
}
