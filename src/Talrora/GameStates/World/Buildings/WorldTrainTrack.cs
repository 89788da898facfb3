/*
 * Marks a track slot with a train id and an attach point for that train. Setting Locked creates or
 * removes a barrier through an optional proxy.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class WorldTrainTrack : MonoBehaviour
    {
        [SerializeField]
        private Transform trainAttachPoint;
        [SerializeField]
        private TrainTrackBarrierProxy barrierProxy;

        private bool locked;
        private string trainId;

        #region Properties
        public Transform TrainAttachPoint
        {
            get { return trainAttachPoint; }
            set { trainAttachPoint = value; }
        }

        /// <summary>
        /// The setter calls the barrier proxy on every assignment, even when the value does not
        /// change. Without a barrier proxy, only the flag changes.
        /// </summary>
        public bool Locked
        {
            get { return locked; }
            set
            {
                locked = value;

                if (barrierProxy != null)
                {
                    if (locked)
                    {
                        barrierProxy.CreateBarrier();
                    }
                    else
                    {
                        barrierProxy.DestroyBarrier();
                    }
                }
            }
        }

        public string TrainId
        {
            get { return trainId; }
        }
        #endregion

        /// <summary>
        /// Stores the id and hands this track to the barrier proxy if one is assigned.
        /// </summary>
        public void Init(string trainId)
        {
            this.trainId = trainId;
            if (barrierProxy != null)
            {
                barrierProxy.Init(this);
            }
        }

        public void Dispose()
        {
            if (barrierProxy != null)
            {
                barrierProxy.Dispose();
            }
        }
    }
}
