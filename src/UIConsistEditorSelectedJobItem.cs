/*
 * Builds the selected freight job header: the product name with its cargo mass, then one
 * required-wagon row per wagon type that can carry the product, each with its needed count and
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Jalnovio;
using UnityEngine.EventSystems;

public class UIConsistEditorSelectedJobItem : MonoBehaviour {
    public Text productNameUI;
    public RectTransform requiredWagonsContainer;
    public MissionSlot freightMission;
    public RectTransform requiredWagonItemPrefab;
    public RectTransform orIconItemPrefab;

    public void Build() {
        // The int cast truncates, so a mass of 42.9 shows as "42 tonnes".
        productNameUI.text = freightMission.product.productName + " - " + ((int)freightMission.cargoMass).ToString() + " tonnes";

        System.Collections.Generic.List<WagonObject> wagons = freightMission.product.FindWagonsForProduct();
        for (int i = 0; i < wagons.Count; i++) {
            // Rows are appended to the container; existing children are not cleared here.
            RequiredWagonItem wagonItem = UIUtils.InstantiateItem(requiredWagonItemPrefab, requiredWagonsContainer).GetComponent<RequiredWagonItem>();
            wagonItem.wagonsCountValueUI.text = wagons[i].GetWagonCountForProduct(freightMission).ToString();
            wagonItem.wagonImage.sprite = SpritesAtlas.GetInstance().GetSprite("train_atlas", wagons[i].iconName);
        }
    }
}
