/*
 * Plays each clip as a one-shot on this object's AudioSource.
 */
using UnityEngine;

namespace Five
{
	[RequireComponent(typeof(AudioSource))]
	public class AudioManager : Singleton<AudioManager>
	{
		public void Play(AudioClip clip)
		{
			GetComponent<AudioSource>().PlayOneShot(clip);
		}
	}
}
