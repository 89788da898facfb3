/*
 * Declares an empty class with no fields, properties or methods.
 */
using UnityEngine;
using CinemaDirector;
using Talrora;
using Core.AssetManager;

namespace AssemblyCSharp
{
	public class AttachBundledCutscene
	{
	}
}
