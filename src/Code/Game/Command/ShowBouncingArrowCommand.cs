/*
 * Finds a target transform from the command data and spawns a bouncing arrow over it through
 * UIBouncingArrowManager. The target comes from the first non-empty id, in the order quest,
 * character, building, object. Quest entries and objects found by object id are flagged as UI
 * targets. A target that can't be found completes the command with no arrow. Subclasses can clear
 * completeImmediately to keep the command running after the arrow appears, and the public static
 * builder lets the same data keys make an arrow elsewhere.
 */
using System.Collections.Generic;

using gs;
using gs.data;

using UnityEngine;

using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Characters;
using Talrora.Managers;
using Core;
using Talrora.UI;

namespace Talrora.Command
{
	/// <summary>
	/// A command to show a bouncing arrow cursor at a particular location in the game world.
	/// 
	/// data = {
	/// 	"cat-id":"cat_harlequin",
	/// 	"building-id":"..."
	/// 	}
	/// </summary>
	public class ShowBouncingArrowCommand : BaseCommand
	{
		#region Consts
		
        /// <summary>
        /// Keys read by CreateArrowFromCommandData; the two destroy keys are also copied, under the
        /// same names, into the arrow parameters.
        /// </summary>
        public const string OVERRIDE_ASSET_ID_KEY = "arrow-asset-id";
        public const string ARROW_FACING_DIRECTION_KEY = "arrow-facing-direction";
		public const string POSITION_OFFSET_KEY = "arrow-position-offset";
		public const string BOUNCE_DISTANCE = "bounce-distance";
		public const string BOUNCE_PERIOD = "bounce-period";
		public const string DESTROY_ON_TARGET_CLICK = "destroyOnTargetClick";
        public const string DESTROY_ON_ANY_CLICK_KEY = "destroy-on-any-click";
        #endregion
		
		#region Protected members
		
		/// <summary>
		/// The arrow that this command handles.
		/// </summary>
		protected UIBouncingArrow arrow;

        /// <summary>
        /// Immediately complete the command after showing the arrow.
        /// </summary>
        protected bool completeImmediately = true;
		
		#endregion
		
		// Constructors
		//---------------------------------------
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public ShowBouncingArrowCommand()
		{}
		
		#endregion
		
		// Overrides
		//---------------------------------------
		#region Overrides
		
		/// <summary>
		/// Called after command is created and fields are initialized.
		/// </summary>
		public override void Start()
		{
            BaseBuilding buildingModel;
            Character characterView;
            // Only targetTransform is needed after the branches; the other locals hold lookup
            // results for whichever branch ran.
            GameObject targetObj = null;
            Transform targetTransform = null;
            
            string buildingId = gs.data.Data.Opt(data,BUILDING_ID_KEY, (string)null);
            string catId = gs.data.Data.Opt(data,OBJECT_ID_KEY, (string)null);
            string characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            string questId = gs.data.Data.Opt(data, QUEST_ID_KEY, (string)null);
            
            bool isTargetUIObject = false;

            // Earlier branches win: if both a quest id and a building id are given, only the quest
            // entry is targeted.
            if (!string.IsNullOrEmpty(questId))
            {
                // Returns the transform of the quest log entry to point at, or null when there is
                // none, which ends the command.
                Transform target = WorldUI.Instance.QuestLogView.UpdateEntry(questId);

                if (target == null)
                {
                    logger.Error("Can't find quest {0}.", questId);
                    Complete();
                    return;
                }

                isTargetUIObject = true;
                targetTransform = target;
            }
            else if (!string.IsNullOrEmpty(characterId))
            {
                characterView = CharacterManager.GetCharacter(characterId);

                if (characterView == null)
                {
                    logger.Error("Can't find character {0}.", characterId);
                    Complete();
                    return;
                }

                targetTransform = characterView.transform;
            }
            else if (!string.IsNullOrEmpty(buildingId))
            {
                buildingModel = BuildingManager.GetBuilding(buildingId);

                // A missing building ends the command without logging, unlike the other branches.
                if (buildingModel == null)
                {
                    Complete();
                    return;
                }

                targetTransform = buildingModel.transform;
            }
            else if (!string.IsNullOrEmpty(catId))
            {
                // The object is looked up by its object id, and a match is treated as a UI object
                // for arrow placement.
                targetObj = ObjectIdManager.FindGameObjectByObjectId(catId, null);

                if (targetObj == null)
                {
                    logger.Error("Can't find target ui object with id {0}.", catId);
                    Complete();
                    return;
                }

                targetTransform = targetObj.transform;
                isTargetUIObject = true;
            }
            else
            {
                // Reached when every id is missing or empty.
                logger.Error("You must provide a cat, building, or UI object id.");
                Complete();
                return;
            }

            // Stored in the protected field so subclasses can subscribe to the arrow after
            // base.Start returns.
            arrow = CreateArrowFromCommandData(data, targetTransform, isTargetUIObject);
            
            // Subclasses clear this flag when they complete later, for example after a click.
            if (completeImmediately)
            {
                Complete();
            }
		}

        #endregion

        /// <summary>
        /// Turns command data into the parameter dictionary that UIBouncingArrowManager.Create
        /// reads, filling a default for each optional value: facing S, bounce distance (1, 1),
        /// period 1 second, destroy on target click true and destroy on any click false. For
        /// example, data with only "bounce-period": 0.5 gives an arrow facing S that bounces (1, 1)
        /// every half second.
        /// </summary>
        public static UIBouncingArrow CreateArrowFromCommandData(object data, Transform targetTransform, bool isTargetUIObject)
        {
            // Extract the params from our command data
            Dictionary<string,object> arrowParams = new Dictionary<string,object>();
            
            gs.data.Data.Set(arrowParams, "targetTransform", targetTransform);
            gs.data.Data.Set(arrowParams, "isTargetUIObject", isTargetUIObject);
                        
            // Optional position offset
            string offsetString = gs.data.Data.Opt(data, POSITION_OFFSET_KEY, (string)null);
            Vector3 positionOffset;

            MathUtils.TryParseVector(offsetString, out positionOffset);
            
            gs.data.Data.Set(arrowParams, "offset", positionOffset);

            // Optional facing direction
            string facingDirection = gs.data.Data.Opt(data, ARROW_FACING_DIRECTION_KEY, (string)null);
            // S is passed as the fallback value for the string-to-enum conversion.
            UIBouncingArrow.FacingDirections facing = EnumUtils.StringToEnum(facingDirection, UIBouncingArrow.FacingDirections.S);
            
            gs.data.Data.Set(arrowParams, "facingDirection", facing);

            // Optional bounce distance (2D only)
            string bounceDistanceString = gs.data.Data.Opt(data, BOUNCE_DISTANCE, (string)null);
            Vector2 bounceDistance;

            // Only a string that parses as a vector replaces the default of (1, 1).
            if (!MathUtils.TryParseVector(bounceDistanceString, out bounceDistance))
            {
                bounceDistance = Vector2.one;
            }

            gs.data.Data.Set<Vector2>(arrowParams, "bounceDistance", bounceDistance);

            // Optional period (in seconds) to bounce around (default is 1.0f second)
            float bouncePeriod = gs.data.Data.Opt<float>(data, BOUNCE_PERIOD, 1f);

            gs.data.Data.Set(arrowParams, "bouncePeriod", bouncePeriod);

            bool destroyOnTargetClick = gs.data.Data.Opt(data, DESTROY_ON_TARGET_CLICK, true);

            gs.data.Data.Set(arrowParams, DESTROY_ON_TARGET_CLICK, destroyOnTargetClick);

            bool destroyOnAnyClick = gs.data.Data.Opt(data, DESTROY_ON_ANY_CLICK_KEY, false);

            gs.data.Data.Set(arrowParams, DESTROY_ON_ANY_CLICK_KEY, destroyOnAnyClick);

            return UIBouncingArrowManager.Create(arrowParams);
        }
	}
}
