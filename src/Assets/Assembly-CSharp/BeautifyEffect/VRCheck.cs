/*
 * Caches two XR flags in public static fields: whether any display subsystem descriptor is
 * registered, and whether any display subsystem is running. Both flags stay false until Init is
 * called, and they are only refreshed when Init runs again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace BeautifyEffect
{
	internal static class VRCheck
	{
		public static bool isActive;
		public static bool isVrRunning;

		/// <summary>
		/// Shared static lists that each check clears before refilling, so entries from an earlier
		/// call are never counted.
		/// </summary>
		private static readonly List<XRDisplaySubsystemDescriptor> displaysDescs = new List<XRDisplaySubsystemDescriptor>();
		private static readonly List<XRDisplaySubsystem> displays = new List<XRDisplaySubsystem>();

		private static bool IsActive()
		{
			displaysDescs.Clear();
			SubsystemManager.GetSubsystemDescriptors(displaysDescs);
			return displaysDescs.Count > 0;
		}

		private static bool IsVrRunning()
		{
			bool vrFound = false;
			displays.Clear();
			SubsystemManager.GetSubsystems(displays);

			foreach (XRDisplaySubsystem xrDisplay in displays)
			{
				if (xrDisplay.running)
				{
					vrFound = true;
					break;
				}
			}

			return vrFound;
		}

		public static void Init()
		{
			isActive = IsActive();
			isVrRunning = IsVrRunning();
		}
	}
}
