/*
 * Shows a kit's king, the name, score and picture stored in the Kit's preferences, or the no-king
 * panel when there is none.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class KitCardKing : MonoBehaviour
{
	public GameObject noKingContainer;
	public GameObject kingContainer;
	public TextMeshProUGUI nameLabel;
	public TextMeshProUGUI scoreLabel;
	public WebImage profileImage;
	/// <summary>
	/// Not saved by Unity; KitCard assigns it at runtime and calls UpdateContainers.
	/// </summary>
	[NonSerialized]
	public Kit kit;

	void Start()
	{
		UpdateContainers();
	}

	public void UpdateContainers()
	{
		// A card with no kit yet shows the no-king panel.
		bool hasKing = kit != null && kit.HasKing;
		noKingContainer.SetActive(!hasKing);
		kingContainer.SetActive(hasKing);

		if(hasKing)
			UpdateKingUI();
	}

	private void UpdateKingUI()
	{
		nameLabel.text = kit.KingName;
		scoreLabel.text = kit.KingScore.ToString() + " " + LanguageManager.GetTranslatedText("app_kits_rank_item_points").ToUpper();
		profileImage.Url = kit.KingImageUrl;
	}
}
