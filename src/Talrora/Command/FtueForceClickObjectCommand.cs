using System.Collections.Generic;
using Core;
using UnityEngine;

namespace Talrora.Command
{
    /// <summary>
    /// Base of the FTUE steps that make the player click one object (object-id): only that object stays touchable,
    /// the arrow and dialog of FtueArrowAndDialogBaseCommand point at it, and the step completes on its click.
    /// is-ui-object (default true) says whether the object is in the UI or in the world.
    /// </summary>
    public abstract class FtueForceClickObjectCommand : FtueArrowAndDialogBaseCommand
    {
        public const string IS_UI_OBJECT_KEY = "is-ui-object";

        private EventTriggerProxy clickProxy;
        private bool addedClickProxy;

        public override void Start()
        {
            base.Start();

            string objectId = gs.data.Data.Opt(data, OBJECT_ID_KEY, (string)null);
            GameObject target = string.IsNullOrEmpty(objectId) ? null : ObjectIdManager.FindGameObjectByObjectId(objectId);
            if (target == null)
            {
                logger.Error("Unable to locate object {0}", objectId);
                Complete();
                return;
            }

            action.WhitelistCollidersByObjectId(new List<string> { objectId });

            clickProxy = target.GetComponent<EventTriggerProxy>();
            if (clickProxy == null)
            {
                clickProxy = target.AddComponent<EventTriggerProxy>();
                addedClickProxy = true;
            }
            clickProxy.ClickedEvent += OnTargetClicked;

            CreateBouncingArrow(target.transform, gs.data.Data.Opt(data, IS_UI_OBJECT_KEY, true));
            CreateNarrativeDialog();
        }

        public override void Complete()
        {
            if (clickProxy != null)
            {
                clickProxy.ClickedEvent -= OnTargetClicked;
                if (addedClickProxy)
                {
                    Object.Destroy(clickProxy);
                }
                clickProxy = null;
            }

            if (action != null)
            {
                action.ReturnCollidersToPreviousState();
            }

            base.Complete();
        }

        private void OnTargetClicked(GameObject target)
        {
            if (!completed)
            {
                Complete();
            }
        }
    }
}
