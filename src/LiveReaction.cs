/*
 * Shows a character sprite for a game moment; a Sunbeam hides itself after 1.5 seconds, while the
 * other reactions stay until the object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public enum Reaction
{
	Su,
	Sunbeam,
	HaberBeam
}

public class LiveReaction : MonoBehaviour
{
 	[SerializeField] private Image image;
	[SerializeField] private Sprite su, sunbeam, haberbeam;

	private float _timer;

	private void OnEnable()
	{
		// A negative timer means no countdown runs.
		_timer = -1f;
	}

	public void SetLiveReaction(Reaction reaction)
	{
		if (reaction == Reaction.Sunbeam)
			_timer = 1.5f;
		else
			_timer = -1f;
		image.sprite = reaction switch
		{
			Reaction.Su => su,
			Reaction.Sunbeam => sunbeam,
			Reaction.HaberBeam => haberbeam,
			_ => image.sprite
		};
	}

	private void Update()
	{
		if (_timer < 0)
			return;
		_timer -= Time.deltaTime;
		if (_timer <= 0)
			gameObject.SetActive(false);
	}
}
