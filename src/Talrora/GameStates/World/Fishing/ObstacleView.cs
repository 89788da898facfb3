/*
 * An obstacle placed in a chunk. Init scales it and shows one random child variant. It accepts any
 * tool except Radar for targeting, counts as a valid target only for DestroyObstacle and Move, and
 * reacts only to DestroyObstacle. Selection highlighting does nothing.
 */
using System;
using UnityEngine;
using Talrora.DataModel.Fishing;

namespace Talrora.GameStates.World.Fishing
{
    public class ObstacleView : ChunkObjectView
    {
       public void Init(int chunkIndex, string obstacleGuid, Action<string> removeObject, ObstacleDef def)
       {
       base.Init(chunkIndex, obstacleGuid, removeObject, def);

       transform.localScale = def.Scale;

       // Exactly one child stays active. With 3 children the pick is 0, 1 or 2; with none, the
       // loop does not run.
       int randomObstacle = UnityEngine.Random.Range(0, transform.childCount);
       for (int index = 0; index < transform.childCount; index++)
       {
       transform.GetChild(index).gameObject.SetActive(randomObstacle == index);
       }
       }

       public override bool CanBeTargeted(FishingToolDef.ToolAction toolAction)
       {
       switch (toolAction)
       {
       case FishingToolDef.ToolAction.Radar:
       return false;
       }

       return true;
       }

       public override bool IsValidTarget(FishingToolDef.ToolAction toolAction)
       {
       switch (toolAction)
       {
       case FishingToolDef.ToolAction.DestroyObstacle:
       case FishingToolDef.ToolAction.Move:
       {
       return true;
       }
       default:
       return false;
       }
       }

       /// <summary>
       /// Every branch calls actionComplete, so the tool controller's pending count always reaches
       /// zero for obstacles. DestroyObstacle also removes the debris in the controller and plays
       /// ripple and rock effects.
       /// </summary>
       public override void UseTool(FishingToolDef fishingToolDef, FishingController controller, Action actionComplete)
       {
       switch (fishingToolDef.ActionType)
       {
       case FishingToolDef.ToolAction.DestroyObstacle:
       {
       controller.DestroyDebris(ChunkIndex, Guid);
       FishingFXContainer.Instance.PlayRipple(transform.position, transform.parent);
       FishingFXContainer.Instance.PlayRocksExplode(transform.position, transform.parent);
       actionComplete();
       OnComplete();
       break;
       }
       default:
       actionComplete();
       break;
       }
       }

       public override void SetSelection(ChunkObjectSelection selection)
       {
       }
       }
       }
