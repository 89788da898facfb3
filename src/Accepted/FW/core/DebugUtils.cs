using System;
using System.Collections.Generic;

using UnityEngine;

namespace Core
{
	/// <summary>
	/// Various useful utilities for debugging on Unity3D
	/// </summary>
	public static class DebugUtils
	{
		/// <summary>
		/// Checks for null input, and logs a 
		/// specified error message
		/// </summary>
		/// <returns><c>true</c>, if the object is not null, <c>false</c> otherwise.</returns>
		/// <param name="checkObject">Object to compare</param>
		/// <param name="category">Category to log as.</param>
		/// <param name="failureMessage">Error Message</param>
		public static bool CheckNull(object checkObject, string category, string failureMessage) {
			// Compares the reference as object, so a destroyed Unity object still counts as
			// non-null here.
			if(checkObject == null) {
				Logster.LogError(category, "NCF : " + failureMessage);
				return false;
			}
			return true; 
		}
		
		/// <summary>
		/// Returns the full hierarchy path for a given GameObject
		/// </summary>
		/// <returns>The GameObject Path.</returns>
		/// <param name="gObj">Unity GameObject.</param>
		public static string GetGameObjectPath(GameObject gObj) {
			// Names are collected leaf first and then reversed: Root > Arm > Hand gives
			// "Root/Arm/Hand".
			StringList stringList = new StringList();
			// The loop always adds at least the object's own name, so removing the trailing slash
			// never works on an empty string.
			Transform transform = gObj.transform;
			
			// iterate up through hierarchy
			while(transform != null) {
				stringList.Add(transform.name);
				transform = transform.parent;
			}
			
			stringList.Reverse();
			string ret = string.Empty;
			foreach(string str in stringList) {
				ret += str + "/";
			}
			// remove the last '/'
			ret = ret.Remove(ret.Length - 1, 1);
			return ret;
		}
	}
}
