/*
 * Fires TimerElapsed once Interval seconds of fixed time have passed, checking on each Update,
 * then restarts or stops according to RepeatCount. Pause and Unpause move the start time forward
 * by the paused span, so pausing does not count towards the interval. Unity also calls the public
 * Start before the first Update.
 */
using UnityEngine; 

namespace Core {
  public class UnityTimer : MonoBehaviour {

		#region Attributes/Properties

		private float _startTime; 
    private float _pauseTime;
    private float _interval; 
		private int   _repeatCount;
    private bool  _active; 

		public int	  RepeatCount { set {_repeatCount = value;} get{return _repeatCount;} }
		public float  Interval    { set {_interval = value;}    get{return _interval;} }
		public bool	  Active      { get{return _active;} }

		#endregion
		//--------------------------------------------------------------------------
		#region Delegates & Events
		public delegate void UnityTimerDelegate();

		public event UnityTimerDelegate TimerElapsed;
    #endregion
		 //--------------------------------------------------------------------------


		#region Public Methods
		public void Start() {
      _startTime = Time.fixedTime; 
			_active = true;
    }

    public void Pause() {
      _pauseTime = Time.fixedTime;
			_active = false;
    }

    public void Unpause() {
      _startTime += (Time.fixedTime-_pauseTime); // resets the start time 
      _active    = true; 
    }
		#endregion

		#region MonoBehaviour

		void Update() {
			if(_active && (Time.fixedTime - _startTime > _interval)){
				// A RepeatCount of -1 repeats forever. Otherwise the count drops by one per firing
				// and the timer stops when it reaches -1, so 2 gives three firings (2 to 1, 1 to
				// 0, 0 to -1 then stop). The event still fires on that last tick.
				if(_repeatCount != -1 && --_repeatCount == -1) _active = false; 
				else
					_startTime = Time.fixedTime; 
				
				if(TimerElapsed != null) TimerElapsed(); 
			}
		}
    #endregion

		#region Utilities
		public void ClearListeners() {
			TimerElapsed = null; 
		
		}
		#endregion
	}
}
