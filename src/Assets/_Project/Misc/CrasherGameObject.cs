using UnityEngine;
using System.Collections.Generic;

namespace Talrora.Misc
{
	public class CrasherGameObject : MonoBehaviour
	{
		public enum CrasherMethod
		{
			NullPointer,
			IndexOutOfRange,
			OutOfMemory,
			AndroidForceCrash
		}

		List<int[]> _memBlock = new List<int[]>();

		bool hasRun = false;

		public static void TriggerCrashBy(CrasherMethod method)
		{
			GameObject crashGameObject = new GameObject("Crasher (" + method.ToString() + ")");
			
			CrasherGameObject component = crashGameObject.AddComponent<CrasherGameObject>();
			component.Method = method;
		}

		public CrasherMethod Method
		{
			get;
			set;
		}
		
		// Use this for initialization
		void Start () 
		{
		}
		
		// Update is called once per frame
		void Update () 
		{
			if(hasRun)
				return;

			hasRun = true;

			switch(Method)
			{
				case CrasherMethod.NullPointer:
					GetNullPointer().ToString();
					break;

				case CrasherMethod.IndexOutOfRange:
					PerformBadArrayAccess(2,5);
					break;

				case CrasherMethod.OutOfMemory:
					SwallowMemory(1, 25);
					hasRun = false;
					break;

				case CrasherMethod.AndroidForceCrash:
					AndroidForceAppCrash();
					break;
			}
		}

		public static object GetNullPointer()
		{
			object obj = null;
			return obj;
		}

		public static void PerformBadArrayAccess(int arraySize, int exceedArrayBy)
		{
			int outOfBoundsIndex = arraySize + Mathf.Min(1, exceedArrayBy);
			int testValue = 666;
			
			int[] testIntArray = new int[arraySize];
			testIntArray[outOfBoundsIndex] = testValue;
		}

		public void SwallowMemory(int blockSizeInMB, int blockCount)
		{
			int numBytesPerInt = 4; // 32-bit ints == 4 bytes
			int numIntsPerMB = (1024 / numBytesPerInt) * 1024;
			int numIntsInBlock = numIntsPerMB * blockSizeInMB;

			for(int count = 0; count < blockCount; count++)
			{
				_memBlock.Add(new int[numIntsInBlock]);
			}
		}

		public void AndroidForceAppCrash()
		{
#if UNITY_ANDROID
			
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            // Get the current activity
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            
            // Create and call the crash method of the example plugin
            AndroidJavaObject ExampleClass = new AndroidJavaObject("net.hockeyapp.exampleunityplugin.ExampleClass");            
            ExampleClass.Call("forceAppCrash", currentActivity);
#endif
		}
	}
}
