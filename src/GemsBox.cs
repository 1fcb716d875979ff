/*
 * Shows one in-app gem pack and starts its purchase on click. On success, the pack's coinPrice is
 * added to the current profile's gems and the profile is autosaved.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalnovio;
using UnityEngine.EventSystems;

public class GemsBox : MonoBehaviour, IPointerClickHandler
{
    public Inapp product;
    public Text coinPrice;
    public Text buyPrice;
    public Text boxTitle;

    private void OnEnable()
    {
        boxTitle.text = product.packName;
        coinPrice.text = product.coinPrice.ToString();
        buyPrice.text = product.formatedPrice;

    }

    void PurchaseSuccessful()
    {
        // Gems are passed by ref, so AddCoins can change the profile's stored value in place, and
        // the save below then writes that value.
        MGPaymentSystem.GetInstance().AddCoins(product.coinPrice, ref Singleton<GameController>.Instance.currentProfile.profileData.gems);
        Profiles.GetInstance().SaveProfile(Singleton<GameController>.Instance.currentProfile, Profiles.SaveType.AUTOSAVE);
    }

    void PurchaseFailed()
    {

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        MGPaymentSystem.GetInstance().BuyProductID(product, gameObject);
    }
}
