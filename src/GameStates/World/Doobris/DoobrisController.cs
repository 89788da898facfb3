/*
 * Shows a debris object's icon and switches it between an idle look and a clearing look. Init
 * loads the icon texture asynchronously and turns it into a sprite when the load callback fires.
 * SetIdle and PlayClear play their named animations and swap which of the two particle-system
 * groups is active.
 */
using Core;
using Talrora.Utils;
using UnityEngine;
using Core.AssetManager;
using System;

namespace Talrora.GameStates.World
{
	public class DoobrisController : MonoBehaviour
	{
		#region Exposed Public Parameters
		[SerializeField] private SpriteRenderer doobrisIcon;
		[SerializeField] private Animation doobrisAnimation;
		[SerializeField] private Utils.AnimatorProxy animatorProxy;
		[SerializeField] private string idleAnimName;
		[SerializeField] private string clearAnimName;
		[SerializeField] private ParticleSystem[] idleParticles;
		[SerializeField] private ParticleSystem[] clearParticles;

		#endregion

		private string iconId;
		private AssetLoadProxy iconLoadProxy;

		/// <summary>
		/// Calls Dispose first, so any previous icon and pending load are dropped before the new id
		/// is stored. With a null or empty id the icon stays cleared and SetIdle is not called.
		/// </summary>
		public void Init(string iconId)
		{
			Dispose();
			this.iconId = iconId;

			if (!String.IsNullOrEmpty(iconId))
			{
				iconLoadProxy = AssetManager.Instance.LoadAssetAsync(iconId, OnIconLoaded);
				SetIdle();
			}
		}

		public void Dispose()
		{
			iconId = null;
			doobrisIcon.sprite = null;
			iconLoadProxy = null;
		}

		/// <summary>
		/// Acts only on the load it is still waiting for. Dispose or a later Init nulls or replaces
		/// iconLoadProxy, so a callback from an older request fails the comparison and is ignored.
		/// </summary>
		private void OnIconLoaded(AssetLoadProxy loadProxy)
		{
			if(iconLoadProxy != null && loadProxy == iconLoadProxy)
			{
				Texture texture = AssetManager.Instance.Get<Texture>(iconId);

				if (texture != null)
				{
					Sprite sprite = Sprite.Create(
						texture as Texture2D,
						new Rect(0f, 0f, texture.width, texture.height),
						new Vector2(0.5f, 0.5f)
					);

					doobrisIcon.sprite = sprite;
					doobrisIcon.enabled = true;
				}

				iconLoadProxy = null;
			}
		}

		public void SetIdle()
		{
			if (!String.IsNullOrEmpty(idleAnimName))
			{
				doobrisAnimation.Play(idleAnimName);
			}
			SetParticleSystemsActive(idleParticles, true);
			SetParticleSystemsActive(clearParticles, false);
		}

		public void PlayClear(Action onComplete)
		{
			if (!String.IsNullOrEmpty(clearAnimName))
			{
				animatorProxy.AnimationComplete += (animName) =>
				{
					if (animName == clearAnimName)
					{
						if (onComplete != null)
						{
							onComplete();
						}
					}
				};

				doobrisAnimation.Play(clearAnimName);
			}
			else
			{
				if (onComplete != null)
				{
					onComplete();
				}
			}
			SetParticleSystemsActive(idleParticles, false);
			SetParticleSystemsActive(clearParticles, true);
		}

		private void SetParticleSystemsActive(ParticleSystem[] particleSystems, bool value)
		{
			foreach(ParticleSystem ps in particleSystems)
				ps.gameObject.SetActive(value);
		}

	}
}
