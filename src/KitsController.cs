/*
 * Builds the kit list screen. It refreshes the kits from the server and waits for the purchases,
 * then instantiates one card per stored kit, sorted by Order.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

// The "Kits" scene: a card per stored kit
public class KitsController : MonoBehaviour
{
	public KitCard cardPrefab;
	public Transform cardsParent;

	void Start()
	{
		StartCoroutine(LoadKits());
	}

	private IEnumerator LoadKits()
	{
		// The purchases request starts before RefreshKits so both downloads run at the same time.
		// It is skipped when there is no app token.
		Coroutine purchases = null;
		if(APIBase.getAppToken() != null)
			purchases = PurchasesDataContainer.Instance.UpdateLocalPurchases();

		yield return KitsManager.Instance.RefreshKits();
		if(purchases != null)
			yield return purchases;

		foreach(Kit kit in KitsDataContainer.Instance.Data.Kits.OrderBy(x => x.Order))
		{
			kit.IsPurchasedRemote = PurchasesDataContainer.Instance.HasPurchasedKit(kit.Id);

			KitCard card = Instantiate(cardPrefab, cardsParent);
			card.kit = kit;
		}
	}
}
