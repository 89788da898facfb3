/*
 * Controls one train building in the world. Init finds the child engine, cars and markers, and
 * loads an animator controller named after the train model's id. The train moves along its track
 * by tweening the normalized time of one animator state with LeanTween instead of letting the clip
 * play on its own. A trip is a loop: a send-off method tweens one animation to its end at 1, and
 * the arrival callback rebuilds the cars and tweens the opposite animation to a stop point chosen
 * by car count. OnTrainReachedStation then stops the smoke, re-enables the car colliders and
 * raises ReachedTrainStationEvent. Init must run before the other methods, because it fills the
 * animator, car and marker fields that they read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using gs;
using gs.log;
using UnityEngine;
using Core;
using Core.AssetManager;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Tracking;
using Talrora.Utils;
using Object = UnityEngine.Object;

namespace Talrora.GameStates.World.Buildings
{
    public class WorldTrain : MonoBehaviour
    {
        public const string ASSET_ID = "WorldTrain";
        public const string ANIMATOR_CONTROLLER_PATH = "AnimatorControllers/{0}";

        private const string SMOKE_PARTICLE_SYSTEM_NAME = "ChimneySmoke";

        public const string ANIM_REQUEST_TO_REWARD = "request_to_reward";
        public const string ANIM_REWARD_TO_REQUEST = "reward_to_request";

        private static gs.log.Logger logger = LoggerFactory.GetLogger<Utils.DefaultLogger>();

        [SerializeField]
        private float trainTweenTime = 4f;
        /// <summary>
        /// GetAnimationStopTValue indexes these lists by car count minus one, so each list covers
        /// trains of one to five cars. For example, a request train with three car models stops at
        /// normalized time 0.40468228.
        /// </summary>
        private List<float> requestTrainStopAnimationTValues = new List<float> {0.3865f,0.39464882f,0.40468228f,0.4147157f,0.42809364f};
        private List<float> rewardTrainStopAnimationTValues = new List<float> {0.48494983f,0.4949833f,0.5083612f,0.51839465f,0.5250836f};
        /// <summary>
        /// Tint for each train model id. Init indexes this dictionary by trainModel.Id, so an id
        /// that is not listed throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, Color> requestTrainColors = new Dictionary<string, Color>
        {
            {"train_1", new Color32(251, 40, 40, 206)},
            {"train_2", new Color32(69, 245, 36, 206)},
            {"train_3", new Color32(0, 109, 236, 206)}
        };
        private WorldTrainCar[] trainCars;
        private WorldTrainEngine trainEngine;
        private ParticleSystem smokeParticleSystem;
        private TrainModel trainModel;
        private Animator animator;
        private Marker[] markers;

        /// <summary>
        /// The animator state and normalized time last set by a tween. PlayTweenedAnimation always
        /// starts from currentAnimationTValue, so callers reset it to 0 when an animation should
        /// start from its beginning.
        /// </summary>
        private string currentAnimationName;
        private float currentAnimationTValue;
        private bool stoppedAtTrainStation;
        /// <summary>
        /// Holds the callback of the running tween until OnAnimationTValueTweenComplete hands it
        /// on.
        /// </summary>
        private Action trainTweenedAnimationCompleteCallback;
        private int trainCarFillAnimsInProgress;

        public Action ReachedTrainStationEvent;
        public Action<String> AnimationCompleteEvent;
        public Action<String> AnimationEventTriggeredEvent;
        #region Properties

        public TrainModel TrainModel => trainModel;

        public WorldTrainCar[] TrainCars => trainCars;

        public bool StoppedAtTrainStation => stoppedAtTrainStation;

        public float TrainTweenTime
        {
            get => trainTweenTime;
            set => trainTweenTime = value;
        }

        public int TrainCarFillAnimsInProgress
        {
            get => trainCarFillAnimsInProgress;
            set => trainCarFillAnimsInProgress = value;
        }

        #endregion

        /// <summary>
        /// A null model is stored and Init returns at once, leaving the animator, cars, markers and
        /// engine unset.
        /// </summary>
        public void Init(TrainModel trainModel, bool newTrain)
        {
            this.trainModel = trainModel;

            if (trainModel == null)
            {
                return;
            }

            animator = GetComponent<Animator>();
            markers = GetComponentsInChildren<Marker>(true);

            Transform smokeSystemTransform = TransformUtils.FindTransformContainingName(transform, SMOKE_PARTICLE_SYSTEM_NAME, true);
            if (smokeSystemTransform != null)
            {
                smokeParticleSystem = smokeSystemTransform.GetComponent<ParticleSystem>();
            }

            // For example, the model id train_2 loads the resource AnimatorControllers/train_2.
            animator.runtimeAnimatorController = (RuntimeAnimatorController) Resources.Load(string.Format(ANIMATOR_CONTROLLER_PATH, trainModel.Id));
            trainEngine = GetComponentInChildren<WorldTrainEngine>();
            trainEngine.Init(this);
            trainCars = GetComponentsInChildren<WorldTrainCar>(true);

            // The engine and every car get the same tint for this train id. The engine's colour is
            // set once per car, with the same value each time.
            foreach (WorldTrainCar trainCar in trainCars)
            {
                trainEngine.SetColor(requestTrainColors[trainModel.Id]);
                trainCar.SetRequestCarColor(requestTrainColors[trainModel.Id]);
            }

            UpdateTrainCars();

            // A new train other than train_1 drives in from the start of the request animation. An
            // existing train snaps straight to its stop point and counts as already at the
            // station. A new train_1 does neither.
            if (newTrain)
            {
                if (trainModel.Id != "train_1")
                {
                    SendRequestTrainToStation();
                }
            }
            else
            {
                SetTrainOrientation();
                stoppedAtTrainStation = true;
            }

            // The scale is set to zero, and the coroutine restores it to one at the end of the
            // current frame. MonoBehaviourProxy runs the coroutine.
            HideTrain();
            MonoBehaviourProxy.Instance.StartCoroutine(UnhideTrain());
        }

        public void Dispose()
        {
            foreach (WorldTrainCar trainCar in trainCars)
            {
                trainCar.Dispose();
            }
        }

        /// <summary>
        /// Hides every car, then re-initialises only the first TrainSize cars from the matching
        /// entries in TrainCarModels, so any extra cars stay hidden. Dispose runs before Init so
        /// that the car's inventory handler is removed before Init subscribes it again.
        /// </summary>
        private void UpdateTrainCars()
        {
            HideTrainCars();

            if (trainModel == null)
            {
                return;
            }

            for (int i = 0; i < trainCars.Length; i++)
            {
                if (i < trainModel.TrainSize)
                {
                    trainCars[i].Dispose();
                    trainCars[i].Init(this, trainModel.TrainCarModels[i]);    
                }
            }
        }

        /// <summary>
        /// Unlike UpdateTrainCars, this only switches renderers on or off and does not bind cars to
        /// models again.
        /// </summary>
        public void UpdateView()
        {
            for (int i = 0; i < trainCars.Length; i++)
            {
                if (i < trainModel.TrainSize)
                {
                    trainCars[i].UpdateView();    
                }
                else
                {
                    trainCars[i].Hide();
                }
            }
        }

        public void UpdateOrientation()
        {
            UpdateTrainCars();
            SetTrainOrientation();
        }

        private void HideTrainCars()
        {
            foreach (WorldTrainCar trainCar in trainCars)
            {
                trainCar.Hide();
            }
        }
        
        private void PlaySmokeEffect()
        {
            if (smokeParticleSystem != null)
            {
                smokeParticleSystem.Play();
            }
        }

        private void StopSmokeEffect()
        {
            if (smokeParticleSystem != null)
            {
                smokeParticleSystem.Stop();
            }
        }
        
        /// <summary>
        /// Resets the start to 0 so the tween runs from the beginning of the request animation to
        /// this train's stop point.
        /// </summary>
        public void SendRequestTrainToStation()
        {
            currentAnimationTValue = 0f;
            PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, GetAnimationStopTValue(), OnTrainReachedStation);
        }

        /// <summary>
        /// Tweens from the current stop point to the end of the animation at 1. The car colliders
        /// are turned off so the cars cannot be picked while the train is moving.
        /// </summary>
        public void SendOffRequestTrain()
        {
            PlaySmokeEffect();
            ActionTracker.Track("untimed-order-filled", 1);
            AudioManager.PlayAudio("sfx_train_departs");
            PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, 1, OnRequestTrainReachedDestination);
            EnableCarColliders(false);
            stoppedAtTrainStation = false;
        }
 
        /// <summary>
        /// The model is not reloaded here, so its TrainState picks which list of stop points the
        /// return trip uses.
        /// </summary>
        private void OnRequestTrainReachedDestination()
        {
            currentAnimationTValue = 0f;
            UpdateTrainCars();
            PlayTweenedAnimation(ANIM_REWARD_TO_REQUEST, GetAnimationStopTValue(), OnTrainReachedStation);
            AudioManager.PlayAudio("sfx_train_arrives");
        }

        public void SendOffRewardTrain()
        {
            ActionTracker.Track("untimed-order-rewards-collected", 1);
            // Asks UntimedOrdersManager to build the next model for this id.
            // OnRewardTrainReachedDestination fetches that model when the train arrives.
            UntimedOrdersManager.CreateTrainModel(trainModel.Id);
            AudioManager.PlayAudio("sfx_train_departs");
            PlaySmokeEffect();
            PlayTweenedAnimation(ANIM_REWARD_TO_REQUEST, 1, OnRewardTrainReachedDestination);
            EnableCarColliders(false);
            stoppedAtTrainStation = false;
        }

        private void OnRewardTrainReachedDestination()
        {
            currentAnimationTValue = 0f;
            // Swaps in the model created by SendOffRewardTrain before the cars are rebuilt and the
            // stop point is read.
            trainModel = UntimedOrdersManager.GetTrainModel(trainModel.Id);
            UpdateTrainCars();
            PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, GetAnimationStopTValue(), OnTrainReachedStation);
            EnableCarColliders(true);
            AudioManager.PlayAudio("sfx_train_arrives");
        }

        /// <summary>
        /// Final step of every trip that takes a callback: it stops the smoke, restores the car
        /// colliders, marks the train as stopped and notifies listeners.
        /// </summary>
        private void OnTrainReachedStation()
        {
            StopSmokeEffect();
            EnableCarColliders(true);
            stoppedAtTrainStation = true;
            ReachedTrainStationEvent?.Invoke();
        }

        /// <summary>
        /// The start value is set equal to the destination first, so PlayTweenedAnimation takes its
        /// snap branch. The pose is placed at once, with no tween and no callback.
        /// </summary>
        private void SetTrainOrientation()
        {
            currentAnimationTValue = GetAnimationStopTValue();

            if (trainModel.TrainState == TrainModel.TrainStates.REQUEST)
            {
                PlayTweenedAnimation(ANIM_REQUEST_TO_REWARD, currentAnimationTValue);
            }
            else
            {
                PlayTweenedAnimation(ANIM_REWARD_TO_REQUEST, currentAnimationTValue);

            }
        }
            
        private void HideTrain()
        {
            transform.localScale = Vector3.zero;
        }

        private IEnumerator UnhideTrain()
        {
            yield return new WaitForEndOfFrame();
            transform.localScale = Vector3.one;
        }

        #region Tweaks

        /// <summary>
        /// Any tween already running on this object is cancelled first, so two tweens never drive
        /// the animator at once. If the start and destination are about equal, the pose is set at
        /// once, the animator is frozen, and the callback runs before this method returns.
        /// Otherwise the callback is stored and the normalized time eases in and out over
        /// trainTweenTime seconds. For example, 0.40468228 to 1 takes 4 seconds by default.
        /// </summary>
        public void PlayTweenedAnimation(String animationName, float destinationTValue, Action animationCompleteCallback = null)
        {
            currentAnimationName = animationName;

            LeanTween.cancel(gameObject);

            bool approximate = Mathf.Approximately(currentAnimationTValue, destinationTValue);
            if (approximate)
            {
                animator.Play(animationName, 0, destinationTValue);
                animator.speed = 0f;
                animationCompleteCallback?.Invoke();
            }
            else
            {
                trainTweenedAnimationCompleteCallback = animationCompleteCallback;

                animator.speed = 1f;
                LeanTween.value(gameObject, currentAnimationTValue, destinationTValue, trainTweenTime)
                    .setOnUpdate(OnAnimationTValueTweenUpdate)
                    .setOnComplete(OnAnimationTValueTweenComplete)
                    .setEase(LeanTweenType.easeInOutQuad);
            }
        }

        /// <summary>
        /// Runs on every tween frame. It plays the stored state at the tweened normalized time, so
        /// the clip only moves as the tween moves.
        /// </summary>
        private void OnAnimationTValueTweenUpdate(float tVal)
        {
            if (string.IsNullOrEmpty(currentAnimationName))
            {
                logger.Warn("Attempting to play empty train animation on train {0}", trainModel.Id);
                return;
            }

            currentAnimationTValue = tVal;
            animator.Play(currentAnimationName, 0, currentAnimationTValue);
        }

        /// <summary>
        /// The animator is frozen at the final pose. The field is cleared before the callback runs
        /// because arrival callbacks start the next tween, which stores its own callback; clearing
        /// afterwards would lose that new callback.
        /// </summary>
        private void OnAnimationTValueTweenComplete()
        {
            animator.speed = 0f;
            if (trainTweenedAnimationCompleteCallback != null)
            {
                Action callback = trainTweenedAnimationCompleteCallback;
                trainTweenedAnimationCompleteCallback = null;
                callback();
            }
        }

        #endregion

        /// <summary>
        /// Uses TrainCarModels.Count, not TrainSize. A count of 0 or more than 5 gives an index
        /// outside the five-entry lists and throws ArgumentOutOfRangeException.
        /// </summary>
        public float GetAnimationStopTValue()
        {
            if (trainModel.TrainState == TrainModel.TrainStates.REQUEST)
            {
                return requestTrainStopAnimationTValues[trainModel.TrainCarModels.Count - 1];
            }
            else
            {
                return rewardTrainStopAnimationTValues[trainModel.TrainCarModels.Count - 1];
            }
        }
        #region Animations

        /// <summary>
        /// Plays a state from its start at normal speed, outside the tween system.
        /// </summary>
        public void PlayAnimation(String animationName)
        {
            animator.speed = 1f;
            animator.Play(animationName, 0, 0f);
        }

        /// <summary>
        /// Passes the name of a finished animation on to AnimationCompleteEvent.
        /// </summary>
        private void OnAnimationComplete(String animationName)
        {
            AnimationCompleteEvent?.Invoke(animationName);
        }

        /// <summary>
        /// Passes the name of a triggered animation event on to AnimationEventTriggeredEvent.
        /// </summary>
        private void OnTriggerAnimationEvent(String eventName)
        {
            AnimationEventTriggeredEvent?.Invoke(eventName);
        }

        #endregion

        /// <summary>
        /// Touches every collider under every car, hidden cars included. GetComponentsInChildren
        /// without includeInactive skips colliders on inactive objects.
        /// </summary>
        public void EnableCarColliders(bool enable)
        {
            foreach (WorldTrainCar car in trainCars)
            {
                foreach (Collider collider in car.GetComponentsInChildren<Collider>())
                {
                    collider.enabled = enable;
                }
            }
        }

        /// <summary>
        /// Returns the first marker whose Id matches, or null if none does. Init collected the
        /// markers with inactive children included.
        /// </summary>
        public Marker GetMarker(string markerId)
        {

            return markers.FirstOrDefault(marker => marker.Id == markerId);

        }
    }
}
