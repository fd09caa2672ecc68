/*
 * Preview button that plays a kit's back and front music layers together on two AudioSources. The
 * static CurrentPlayer lets a new preview pause the one already playing. OnButtonClick either
 * pauses, or plays the kit when it is downloaded, or downloads it first with a spinning indicator
 * and then plays. Pause during the download cancels the automatic play that would follow.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class KitPlayer : MonoBehaviour
{
	/// <summary>
	/// The preview playing or downloading now, if any.
	/// </summary>
	public static KitPlayer CurrentPlayer;

	public GameObject playButton;
	public GameObject pauseButton;
	public Transform loadingIndicator;

	private bool isLoading;
	private bool isPlaying;
	private KitCard kitCard;
	private AudioSource backSource;
	private AudioSource frontSource;

	private void Start()
	{
		kitCard = GetComponentInParent<KitCard>();

		playButton.SetActive(true);
		pauseButton.SetActive(false);
		loadingIndicator.gameObject.SetActive(false);
	}

	public void Play()
	{
		// Does nothing while playing or when the kit has no bundle on disk.
		if(isPlaying || !kitCard.kit.IsDownloaded)
			return;

		isPlaying = true;
		CurrentPlayer = this;

		playButton.SetActive(false);
		pauseButton.SetActive(true);
  
		// Started by name, so StopCoroutine("SetupAudioSources") can stop it.
		StartCoroutine("SetupAudioSources");
	}

	private IEnumerator SetupAudioSources()
	{
		// Sources are added once and reused by later plays.
		if(frontSource == null)
		{
			frontSource = gameObject.AddComponent<AudioSource>();
			frontSource.playOnAwake = false;

		}

		if(backSource == null)
		{
			backSource = gameObject.AddComponent<AudioSource>();
			backSource.playOnAwake = false;
		}

		backSource.time = 0;
		frontSource.time = 0;

		yield return kitCard.kit.LoadAssetBundleAsync();
		yield return kitCard.kit.LoadMusicAsync(Kit.MusicLayer.Back, clip => backSource.clip = clip);
		yield return kitCard.kit.LoadMusicAsync(Kit.MusicLayer.Front, clip => frontSource.clip = clip);

		// Pause may come while the clips load; the clips are still assigned but not started.
		if(isPlaying)
		{
			kitCard.kit.IsNew = false;
			kitCard.UpdateContent();
			backSource.Play();
			frontSource.Play();
		}
	}

	public void Pause()
	{
		isPlaying = false;

		if(isLoading)
			CancelLoading();

		if(backSource != null)
		{
			backSource.Pause();
			frontSource.Pause();
		}

		playButton.SetActive(true);
		pauseButton.SetActive(false);

		if(CurrentPlayer == this)
			CurrentPlayer = null;
	}

	public void StartLoading()
	{
		// Nothing to show when the kit is already on disk.
		if(isLoading || kitCard.kit.IsDownloaded)
		{
			return;
		}

		isLoading = true;
		loadingIndicator.gameObject.SetActive(true);
		loadingIndicator.transform.localEulerAngles = Vector3.forward * 45;
		// Spins a full turn each second, looping until DOKill in CancelLoading.
		loadingIndicator.DOLocalRotate(Vector3.back * 360, 1, RotateMode.LocalAxisAdd).SetEase(Ease.InOutCirc).SetLoops(-1);

		playButton.SetActive(false);
		pauseButton.SetActive(true);
	}

	public void CancelLoading()
	{
		if(!isLoading)
		{
			return;
		}

		isLoading = false;

		loadingIndicator.DOKill(false);
		loadingIndicator.gameObject.SetActive(false);
	}

	private void Download()
	{
		CurrentPlayer = this;
		StartLoading();
		KitDownloader.Instance.DownloadKit(kitCard.kit, (success) =>
		{
			// The result is ignored. isLoading is still true only if nobody paused; Pause clears
			// the spinner and Play starts the music, or leaves the play button showing when the
			// download failed.
			if(isLoading)
			{
				Pause();
				Play();
			}
		});
	}

	public void OnButtonClick()
	{
		if(isLoading || isPlaying)
		{
			Pause();
		}
		else
		{
			// Only one preview plays at a time.
			if(CurrentPlayer != null)
			{
				CurrentPlayer.Pause();
			}

			if(kitCard.kit.IsDownloaded)
				Play();
			else
				Download();
		}
	}
}
