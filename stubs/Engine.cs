// Stand-in for the host's part, which Unity plays and no Unity API exposes: the frame loop that fires
// Invokes, calls Update and resumes coroutines, in simulated time with no real sleeping.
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
					TakeDue(behaviour.invokes).ForEach(i => behaviour.SendMessage(i.Key));
				}
				foreach (MonoBehaviour behaviour in Behaviours()) {
					behaviour.SendMessage("Update");
				}
				foreach (MonoBehaviour behaviour in Behaviours()) {
					TakeDue(behaviour.coroutines).ForEach(c => behaviour.Resume(c.Key));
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

		/// <summary>
		/// Removes and returns the entries whose time has come.
		/// </summary>
		private static List<KeyValuePair<T, float>> TakeDue<T>(List<KeyValuePair<T, float>> scheduled)
		{
			List<KeyValuePair<T, float>> due = scheduled.FindAll(s => s.Value <= Time.time);
			scheduled.RemoveAll(s => s.Value <= Time.time);
			return due;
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
