// Stand-in for ScrambleKit's effect trigger, which no registry here serves.
using UnityEngine;

namespace ScrambleKit
{
	public class FXTrigger : MonoBehaviour
	{
		public Transform effectPrefab;

		// Spawns the effect prefab at the given transform's position and rotation.
		public void Trigger(Transform at) {
			Instantiate(effectPrefab, at.position, at.rotation);
		}
	}
}
