/*
 * Rebuilds the fleet list each time this object is enabled or RefreshFleetUI is called. It clears
 * the old rows, adds one prefab row per ship in GameManager.Instance.ownedShips, fills that row's
 * localized labels and icon, and adds up cargo capacity as it goes. The summary texts are then
 * filled from that total and from GameManager values.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using TMPro;

public class FleetPageManager : MonoBehaviour
{
    public Transform fleetListParent;
    public GameObject fleetShipEntryPrefab;
    public TMP_Text totalCargoText;
    public TMP_Text totalSailorsText;
    public TMP_Text fleetCountText;

    private void OnEnable() => RefreshFleetUI();

    public void RefreshFleetUI()
    {
        // Unity's Destroy is deferred until the end of the frame, so the old rows stay under the
        // parent for the rest of this frame.
        foreach (Transform child in fleetListParent) Destroy(child.gameObject);

        int cargoCapacity = 0;
        foreach (var ship in GameManager.Instance.ownedShips)
        {
            // The prefab must have a "Details" child containing "Name", "Durability", "Cargo" and
            // "Sailors" texts, plus an "Icon" Image child; a missing child makes Find return null
            // and the lookup throws.
            var go = Instantiate(fleetShipEntryPrefab, fleetListParent);
            Transform details = go.transform.Find("Details");

            details.Find("Name").GetComponent<TMP_Text>().text = ship.data.shipName.GetLocalizedString();
            details.Find("Durability").GetComponent<TMP_Text>().text =
                string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Label_Durability"),
                              ship.currentDurability, ship.data.durability);
            details.Find("Cargo").GetComponent<TMP_Text>().text =
                string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Label_Cargo"),
                              ship.data.cargoCapacity);
            details.Find("Sailors").GetComponent<TMP_Text>().text =
                string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Label_Sailors"),
                              ship.assignedSailors, ship.data.maxSailors);

            go.transform.Find("Icon").GetComponent<Image>().sprite = ship.data.icon;
            // Running cargo total, for example ships of 100 and 50 capacity give 150.
            cargoCapacity += ship.data.cargoCapacity;
        }

        totalCargoText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Label_TotalCargo"), cargoCapacity);
        // The sailor total is not summed in the loop; both numbers come from GameManager.
        totalSailorsText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Label_TotalSailors"),
                                              GameManager.Instance.currentSailors, GameManager.Instance.GetTotalFleetMaxSailors());
        fleetCountText.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UITexts", "Label_FleetCount"),
                                            GameManager.Instance.ownedShips.Count, GameManager.Instance.maxFleetSize);
    }
}
