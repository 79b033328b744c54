/*
 * Initialize calls OnInitializing on each scene behaviour that is a configurator and collects
 * those that are strategies; Update then calls OnUpdating on the collected strategies, in
 * collection order, until Shutdown empties the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation.Managers
{
	/// <summary>
	/// Runs the scene configurators and strategies found on the scene's behaviours.
	/// </summary>
	public static class SceneManager
	{
		private static List<ISceneStrategy> strategies = new List<ISceneStrategy>();

		public static IEnumerator Initialize()
		{
			var behaviours = Object.FindObjectsOfType(typeof(MonoBehaviour));
			for (int i = 0; i < behaviours.Length; i++)
			{
				var configurator = behaviours[i] as ISceneConfigurator;
				if (configurator != null)
					configurator.OnInitializing();

				var strategy = behaviours[i] as ISceneStrategy;
				// Without the Contains check, a second Initialize before Shutdown would make a
				// strategy update twice per Update.
				if (strategy != null && !strategies.Contains(strategy))
					strategies.Add(strategy);
			}
			yield break;
		}

		public static void Update()
		{
			for (int i = 0; i < strategies.Count; i++)
				strategies[i].OnUpdating();
		}

		public static void Shutdown()
		{
			strategies.Clear();
		}
	}
}
