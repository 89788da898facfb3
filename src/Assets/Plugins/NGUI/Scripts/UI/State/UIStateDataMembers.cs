/*
 * Captures and restores a GameObject's look for one state by keeping, for each supported kind of
 * component, an array that holds either no entry or exactly one snapshot. Store first gathers the
 * runtime types of all components on the object. It then rebuilds every array from scratch, so a
 * snapshot exists only for kinds actually present. Apply replays each one-entry array onto a
 * GameObject in the fixed order listed.
 */
using System;
using System.Collections.Generic;
using Talrora.Rendering;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataMembers
    {
        /// <summary>
        /// Each of these arrays has length 0 or 1; length 1 means the matching component was
        /// present when the state was last stored.
        /// </summary>
        [SerializeField] private UIStateDataTransform[] transformData = new UIStateDataTransform[0];
        [SerializeField] private UIStateDataUIWidget[] widgetData = new UIStateDataUIWidget[0];
        [SerializeField] private UIStateDataUISprite[] spriteData = new UIStateDataUISprite[0];
        [SerializeField] private UIStateDataUILabel[] labelData = new UIStateDataUILabel[0];
        [SerializeField] private UIStateDataUITexture[] textureData = new UIStateDataUITexture[0];
        [SerializeField] private UIStateDataUIAsyncTexture[] asyncTextureData = new UIStateDataUIAsyncTexture[0];
        [SerializeField] private UIStateDataUI2DSprite[] ui2DSpriteData = new UIStateDataUI2DSprite[0];
        [SerializeField] private UIStateDataTMP[] textMeshProData = new UIStateDataTMP[0];
        [SerializeField] private UIStateDataRenderQueue[] renderQueueData = new UIStateDataRenderQueue[0];
        [SerializeField] private UIStateDataSpriteRenderer[] spriteRendererData = new UIStateDataSpriteRenderer[0];
        [SerializeField] private UIStateDataTextContainer[] textContainers = new UIStateDataTextContainer[0];
        [SerializeField] private UIStateDataUILayout[] uiLayoutData = new UIStateDataUILayout[0];
        [SerializeField] private UIStateDataAnimatedAlpha[] animatedAlphaData = new UIStateDataAnimatedAlpha[0];
        [SerializeField] private UIStateDataAnimatedColor[] animatedColorData = new UIStateDataAnimatedColor[0];
        [SerializeField] private UIStateDataAnimatedWidget[] animatedWidgetData = new UIStateDataAnimatedWidget[0];


        public void Store(GameObject go)
        {
            HashSet<Type> typesPresent = new HashSet<Type>();

            // Added explicitly so the transform snapshot matches even when the object's transform
            // reports a derived runtime type such as RectTransform.
            typesPresent.Add(typeof(Transform));

            foreach (Component component in go.GetComponents<Component>())
            {
                // Types are recorded exactly as GetType returns them. A component therefore only
                // counts for an entry whose ComponentType names that exact class, not one of its
                // base classes.
                typesPresent.Add(component.GetType());
            }

            TryStoreStateData(ref transformData, go, typesPresent);
            TryStoreStateData(ref widgetData, go, typesPresent);
            TryStoreStateData(ref spriteData, go, typesPresent);
            TryStoreStateData(ref labelData, go, typesPresent);
            TryStoreStateData(ref textureData, go, typesPresent);
            TryStoreStateData(ref asyncTextureData, go, typesPresent);
            TryStoreStateData(ref ui2DSpriteData, go, typesPresent);
            TryStoreStateData(ref textMeshProData, go, typesPresent);
            TryStoreStateData(ref renderQueueData, go, typesPresent);
            TryStoreStateData(ref spriteRendererData, go, typesPresent);
            TryStoreStateData(ref textContainers, go, typesPresent);
            TryStoreStateData(ref uiLayoutData, go, typesPresent);
            TryStoreStateData(ref animatedAlphaData, go, typesPresent);
            TryStoreStateData(ref animatedColorData, go, typesPresent);
            TryStoreStateData(ref animatedWidgetData, go, typesPresent);
        }

        public void Apply(GameObject go)
        {
            // Arrays of length 0 are skipped, so components that were absent at store time are
            // left as they are.
            TryApplyStateData(transformData, go);
            TryApplyStateData(widgetData, go);
            TryApplyStateData(spriteData, go);
            TryApplyStateData(labelData, go);
            TryApplyStateData(textureData, go);
            TryApplyStateData(asyncTextureData, go);
            TryApplyStateData(ui2DSpriteData, go);
            TryApplyStateData(textMeshProData, go);
            TryApplyStateData(renderQueueData, go);
            TryApplyStateData(spriteRendererData, go);
            TryApplyStateData(textContainers, go);
            TryApplyStateData(uiLayoutData, go);
            TryApplyStateData(animatedAlphaData, go);
            TryApplyStateData(animatedColorData, go);
            TryApplyStateData(animatedWidgetData, go);
        }

        public static void TryStoreStateData<T>(ref T[] data, GameObject targetGo,
                                                HashSet<Type> typesPresent) where T : UIStateData
        {
            // A fresh instance is created first so its ComponentType can be read; when that type
            // is present, the instance becomes the new snapshot. T needs a public parameterless
            // constructor for this call.
            T target = Activator.CreateInstance<T>();

            if (typesPresent.Contains(target.ComponentType))
            {
                // The array is replaced rather than updated, so any earlier snapshot for this kind
                // is discarded.
                data = new T[1];
                data[0] = target;
                data[0].StoreStateData(targetGo);
            }
            else if (data.Length > 0)
            {
                // When the component is gone, a previously stored snapshot is dropped so Apply
                // will skip it.
                data = new T[0];
            }
        }

        public static void TryApplyStateData(UIStateData[] data, GameObject targetGo)
        {
            if (data.Length == 1)
            {
                data[0].ApplyStateData(targetGo);
            }
        }
    }
}
