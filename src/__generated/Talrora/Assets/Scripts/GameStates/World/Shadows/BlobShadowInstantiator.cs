/*
 * Configures a newly instantiated blob-shadow prefab from this component's settings. After the
 * base instantiator finishes, FinalizeInstance finds the SwiftShadow on the instance and applies
 * the size. It can then move the shadow under an ancestor of this object that matches by name, and
 * it gives the instance this object's layer and sets the static flag. Static shadows get their
 * geometry recalculated last, after every other setting is in place.
 */
using System;
using Core.AssetManager;
using LostPolygon.SwiftShadows;
using UnityEngine;
using gs;
using gs.log;

namespace Talrora.GameStates.World.Shadows
{
    public class BlobShadowInstantiator : PrefabAssetInstantiator
    {
        [SerializeField, Tooltip("How large the shadow should be")]
        private float shadowSize;
        [SerializeField, Tooltip("Name of gameobject to locate in parent hierarchy")]
        public string TargetName;

        [Tooltip("Whether or not the shadow is static")]
        [SerializeField]
        private bool staticShadow = true;

        [NonSerialized]
        private SwiftShadow swiftShadow;

        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<BlobShadowInstantiator>();
        
        public float ShadowSize
        {
            get { return shadowSize; }
            set { shadowSize = value; }
        }

        public bool StaticShadow
        {
            get { return staticShadow; }
            set { staticShadow = value; }
        }

        protected override void FinalizeInstance(GameObject instance)
        {
            // The base runs first, so the parent instantiator has finished with the instance
            // before its shadow is adjusted.
            base.FinalizeInstance(instance);

            swiftShadow = instance.GetComponent<SwiftShadow>();
            if (swiftShadow != null)
            {
                swiftShadow.ShadowSize = shadowSize;

                if (!String.IsNullOrEmpty(TargetName))
                {
                    // The lowercased value is written back to the field, so later calls compare
                    // against the lowercased text.
                    TargetName = TargetName.ToLower();

                    Transform curTrans = transform;
                    while (curTrans != null)
                    {
                        if (curTrans && curTrans.name.ToLower().Contains(TargetName)) // Getting target transform
                        {
                            // The walk stops at the first match, so the nearest matching transform
                            // wins. Passing false keeps local values, and zeroing localPosition
                            // puts the shadow at that transform's origin.
                            swiftShadow.gameObject.transform.SetParent(curTrans.gameObject.transform, false);
                            swiftShadow.transform.localPosition = Vector3.zero;
                            break;
                        }

                        curTrans = curTrans.parent;
                    }
                }

                if (instance.layer != gameObject.layer)
                {
                    // The shadow is unregistered before the layer changes and registered again
                    // afterwards, so the layer switch never happens while it is registered.
                    swiftShadow.UnregisterShadow();
                    instance.layer = gameObject.layer;
                    swiftShadow.RegisterShadow(false);
                }

                if (swiftShadow.IsStatic != staticShadow)
                {
                    swiftShadow.IsStatic = staticShadow;
                }

                // Recalculate vertices
                if (swiftShadow.IsStatic)
                    swiftShadow.RecalculateShadow();
            }
            else
            {
                logger.Error("Instantiated what should have been a blob shadow, but no component of type SwiftShadow was found on the shadow instance.");
            }
        }

    }
}
