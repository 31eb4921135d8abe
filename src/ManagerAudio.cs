/*
 * Plays one random background song on its own AudioSource at start. Sound effects go either
 * round-robin through a pool of channels or to a single priority channel.
 */
#pragma warning disable 0168

using UnityEngine;
using System;
using DG.Tweening;

#pragma warning restore 0168

public class ManagerAudio : MonoBehaviour
{
	#region # SINGLETON #

	private static ManagerAudio _instance;
	public static ManagerAudio Instance { get{ return _instance; } }

	#endregion

	#region # CONFIG #

	[SerializeField]
	private AudioSource[] _audios;

	[SerializeField]
	private AudioSource _priorityChannel;

	[SerializeField]
	private AudioClip[] _songs;

	#endregion

	#region # PRIVATE #

	private AudioSource _audio;

	private int _channelIndex = -1;

	#endregion

	#region # METHODS #

	private void Awake()
	{
		_instance = this;
		_audio = GetComponent<AudioSource>();
	}

	private void Start()
	{
		AudioClip song = null;

		if(_songs.Length > 0)
		{
			song = _songs[UnityEngine.Random.Range(0, _songs.Length)];
		}

		_audio.clip = song;
		_audio.Play();
	}

	public void Play(AudioClip audio, playMode mode = playMode.Normal)
	{
		if(mode == playMode.Normal)
		{
			// Starting from -1, the first call uses channel 0, each later call takes the next one
			// with wrap-around, and it cuts off whatever that channel was playing.
			++_channelIndex;
			if(_channelIndex >= _audios.Length)
			{
				_channelIndex = 0;
			}

			AudioSource source = _audios[_channelIndex];
			source.clip = audio;
			source.Play();
		}
		else if(mode == playMode.Priority && !_priorityChannel.isPlaying)
		{
			_priorityChannel.clip = audio;
			_priorityChannel.Play();
		}
	}

	#endregion

	#region # ENUMS #

	public enum playMode
	{
		Normal,
		Priority
	}

	#endregion
}
