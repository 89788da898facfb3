/*
 * Represents a clearable chunk belonging to a BaseBuilding. Init records the parent, caches and
 * enables all child colliders, and locates an attach point. Hide fades the chunk out, turns its
 * colliders off and can spawn a particle burst at the attach point. The Cleared flag is only
 * stored here, and other code sets it.
 */
using Core;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class BuildingMuckChunk : MonoBehaviour
    {
        #region Constants
        private const string CLEAR_EFFCT_PARTICLE_SYSTEM_PATH = "ParticleSystems/FX_clearable_muck_leaf_burst";

        private const string ATTACH_POINT = "attachpoint";

        private const float ALPHA_OUT_DURATION = 0.2f;
        #endregion

        #region Members Variables
        private bool cleared = false;

        private BaseBuilding parentBuilding;

        private Collider[] colliders;

        private ParticleSystem clearEffectParticleSystem;

        /// <summary>
        /// Falls back to this object's own transform when no child matches, so AttachPoint is
        /// non-null after Init.
        /// </summary>
        private Transform attachPoint;
        #endregion

        #region Public Methods
        /// <summary>
        /// Init must run before Hide, because Hide's EnableColliders iterates the colliders array
        /// filled here.
        /// </summary>
        public void Init(BaseBuilding parentBuilding)
        {
            this.parentBuilding = parentBuilding;

            colliders = GetComponentsInChildren<Collider>();

            EnableColliders(true);

            // Searches beneath this transform for a child whose name contains "attachpoint".
            attachPoint = Core.TransformUtils.FindTransformContainingName(transform, ATTACH_POINT, true);

            if (attachPoint == null)
            {
                attachPoint = transform;
            }
            
        }

        public void Hide(bool playClearEffect)
        {
            // LeanTween fades the alpha to 0 over 0.2 s, but the GameObject itself stays active.
            LeanTween.alpha(gameObject, 0.0f, ALPHA_OUT_DURATION);

            EnableColliders(false);

            if (playClearEffect)
            {
                GameObject obj = ObjectManager.Instantiate(CLEAR_EFFCT_PARTICLE_SYSTEM_PATH);

                // A failed spawn returns early, and by then the fade and collider disabling have
                // already happened, so the chunk still hides without the effect.
                if (obj == null)
                {
                    return;
                }

                ParticleSystem ps = obj.GetComponent<ParticleSystem>();

                if (ps == null)
                {
                    return;
                }

                // Parenting with worldPositionStays false snaps the effect onto the attach point.
                // Unparenting with true then keeps that world pose while detaching it, so later
                // changes to the chunk do not carry the effect along.
                ps.transform.SetParent(attachPoint, false);
                ps.transform.SetParent(null, true);
                ps.Play();
            }

        }
        #endregion

        #region Private Methods
        private void EnableColliders(bool enable)
        {
            foreach(var col in colliders)
            {
                col.enabled = enable;
            }
        }
        #endregion

        #region Public Properties
        public BaseBuilding ParentBuilding
        {
            get { return parentBuilding; }
        }

        public bool Cleared
        {
            get { return cleared; }
            set { cleared = value; }
        }

        public Transform AttachPoint { get { return attachPoint; } }
        #endregion
    }
}
