// Stand-in for the host's part, which Unity plays and no Unity API exposes: the frame loop that fires
// Invokes, calls Update and resumes coroutines, in simulated time with no real sleeping.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();

		/// <summary>
		/// Plays frames of Time.deltaTime until that many simulated seconds have passed.
		/// </summary>
		public static void Run(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end) {
				Time.time += Time.deltaTime;
				foreach (MonoBehaviour behaviour in Behaviours()) {
					List<KeyValuePair<string, float>> due = behaviour.invokes.FindAll(i => i.Value <= Time.time);
					behaviour.invokes.RemoveAll(i => i.Value <= Time.time);
					due.ForEach(i => behaviour.SendMessage(i.Key));
				}
				foreach (MonoBehaviour behaviour in Behaviours()) {
					behaviour.SendMessage("Update");
				}
				foreach (MonoBehaviour behaviour in Behaviours()) {
					List<KeyValuePair<IEnumerator, float>> due = behaviour.coroutines.FindAll(c => c.Value <= Time.time);
					behaviour.coroutines.RemoveAll(c => c.Value <= Time.time);
					due.ForEach(c => behaviour.Resume(c.Key));
				}
			}
		}

		/// <summary>
		/// Destroys every object, calling OnDestroy on each of its components, as Unity does when
		/// the application quits.
		/// </summary>
		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in Behaviours()) {
				behaviour.SendMessage("OnDestroy");
			}
			foreach (GameObject go in objects) {
				go.destroyed = true;
				go.components.ForEach(c => c.destroyed = true);
			}
			objects.Clear();
		}

		private static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray()) {
				foreach (Component component in go.components) {
					if (component is MonoBehaviour && component) {
						behaviours.Add((MonoBehaviour)component);
					}
				}
			}
			return behaviours;
		}
	}
}
