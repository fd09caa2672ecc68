/*
 * Fills this object's TextMeshPro label with the translated purchase conditions. The %@1, %@2 and
 * %@3 tags in that text are replaced by the localized prices of the weekly, monthly and yearly
 * subscription products.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

public class ConditionsController : MonoBehaviour
{
    void Awake()
    {
        Destroy(gameObject);
    }

    void Start()
    {
        UpdateText();
    }

    string ReplaceWithProductPrice(string text, string tag, string productId) {
        Product product = IAPManager.Instance.FindProduct(productId);
        // When IAPManager cannot find the product, its tag shows "-" instead of a price.
        string priceString = product != null ? product.metadata.localizedPriceString : "-";

        return text.Replace(tag, priceString);
    }

    void UpdateText() {
        // Line breaks are stripped from the translation before the tags are replaced.
        string text = LanguageManager.GetTranslatedText("app_decription_purchase").Replace("\n", string.Empty);
        text = ReplaceWithProductPrice(text, "%@1", IAPManager.SUBSCRIPTION_WEEK);
        text = ReplaceWithProductPrice(text, "%@2", IAPManager.SUBSCRIPTION_MONTH);
        text = ReplaceWithProductPrice(text, "%@3", IAPManager.SUBSCRIPTION_YEAR);

        gameObject.GetComponent<TextMeshProUGUI>().SetText(text);
    }

    void OnProductsUpdate() {
        UpdateText();
    }

    void OnDestroy() {

    }
}
