// Part of the Prime31 plug-ins' stand-in: the native plug-ins answer on a later frame (through
// UnitySendMessage to their manager object), so the stand-in queues each answer and raises it from
// this component's Update, on a kept-alive GameObject made at first use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	internal sealed class P31Dispatcher : MonoBehaviour
	{
		private static P31Dispatcher instance;
		private static readonly Queue<Action> pending = new Queue<Action>();

		/// <summary>Runs the answer on the next frame.</summary>
		internal static void Later(Action answer)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("prime[31]");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<P31Dispatcher>();
			}
			lock (pending)
			{
				pending.Enqueue(answer);
			}
		}

		private void Update()
		{
			int count;
			lock (pending)
			{
				count = pending.Count;
			}
			// Answers queued while these run wait for the next frame.
			for (int index = 0; index < count; index++)
			{
				Action answer;
				lock (pending)
				{
					answer = pending.Dequeue();
				}
				answer();
			}
		}
	}
}
