/*
 * Keeps a lazily created singleton list of billboarded sprites. Once per frame, in LateUpdate
 * through MonoBehaviourProxy, it calls each sprite's UpdateTransform.
 */
using System.Collections.Generic;
using Talrora.Misc;

namespace Talrora.Managers
{
	/// <summary>
	/// Turns the registered billboarded world sprites toward the active camera after each frame's camera moves.
	/// </summary>
	public class BillboardedWorldSpriteManager
	{
		private static BillboardedWorldSpriteManager instance;

		public static BillboardedWorldSpriteManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new BillboardedWorldSpriteManager();
				}
				return instance;
			}
		}

		private List<BillboardedWorldSprite> sprites = new List<BillboardedWorldSprite>();
		private MonoBehaviourProxy proxy;

		public void Register(BillboardedWorldSprite sprite)
		{
			if (!sprites.Contains(sprite))
			{
				sprites.Add(sprite);
			}
			// The manager subscribes on the first Register, and again whenever
			// MonoBehaviourProxy.Instance is a different object from the one it holds.
			if (proxy == null || proxy != MonoBehaviourProxy.Instance)
			{
				proxy = MonoBehaviourProxy.Instance;
				proxy.LateUpdateEvent += UpdateSprites;
			}
		}

		public void Unregister(BillboardedWorldSprite sprite)
		{
			sprites.Remove(sprite);
		}

		private void UpdateSprites()
		{
			// Destroyed sprites are pruned before the loop, so UpdateTransform is never called on
			// them.
			sprites.RemoveAll(sprite => sprite == null);
			for (int i = 0; i < sprites.Count; i++)
			{
				sprites[i].UpdateTransform();
			}
		}
	}
}
