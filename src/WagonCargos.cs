using UnityEngine;

/// <summary>
/// Shows the load of a freight wagon. The cargo models are children of the wagon named as in
/// WagonObject.productPrefabsName, in the order of WagonObject.products.
/// </summary>
public class WagonCargos : MonoBehaviour
{
    /// <summary>
    /// Shows the model of a visible product, its height scaled to amount (percent of a full load).
    /// </summary>
    public void LoadCargo(ProductObject product, int amount)
    {
        UnloadCargo();
        if (!product.isVisible)
        {
            return;
        }
        Transform cargo = GetCargo(product);
        if (cargo == null)
        {
            return;
        }
        cargo.localScale = new Vector3(1f, Mathf.Clamp01(amount / 100f), 1f);
        cargo.gameObject.SetActive(true);
    }

    public void UnloadCargo()
    {
        WagonObject data = GetComponent<TrainWagonPseudoPhysic>().data;
        foreach (string cargoName in data.productPrefabsName)
        {
            Transform cargo = transform.Find(cargoName);
            if (cargo != null)
            {
                cargo.gameObject.SetActive(false);
            }
        }
    }

    Transform GetCargo(ProductObject product)
    {
        WagonObject data = GetComponent<TrainWagonPseudoPhysic>().data;
        int index = data.products.IndexOf(product);
        if (index < 0 || index >= data.productPrefabsName.Count)
        {
            return null;
        }
        return transform.Find(data.productPrefabsName[index]);
    }
}
