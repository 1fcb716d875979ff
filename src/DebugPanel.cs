/*
 * Shows the stream manager's position offset in a label every frame, and fills a dropdown with one
 * entry per child of the train station passengers manager. Picking an entry sends that child's
 * stored position to the stream manager. Start must call PopulateDropdown before wiring the
 * listener, because the handler looks entries up in the cities list built there.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DebugPanel : MonoBehaviour
{
    
    public struct CityPositions
    {
        public string city;
        public Vector3 position;
        public Dropdown.OptionData data;
    }

    public Text positionLabel;
    public Dropdown teleportDropdown;

    List<CityPositions> cities;

    void Update()
    {
        if (positionLabel != null)
        {
            // The x and z values show two decimals and y shows one.
            string text = MGStreamManager.positionOffset.x.ToString("F2") + ", " + MGStreamManager.positionOffset.y.ToString("F1") + ", " + MGStreamManager.positionOffset.z.ToString("F2");
            positionLabel.text = text;
        }
    }

    void Start()
    {
        if (teleportDropdown == null)
            teleportDropdown = GetComponentInChildren<Dropdown>();

        PopulateDropdown();
        teleportDropdown.onValueChanged.RemoveAllListeners();
        teleportDropdown.onValueChanged.AddListener(OnTeleportValueChanged);
    }

    void PopulateDropdown()
    {
        cities = new List<CityPositions>();
        teleportDropdown.ClearOptions();

        List<Dropdown.OptionData> data = new List<Dropdown.OptionData>();
        for (int i = 0; i < TrainStationPassengersManager.Instance.transform.childCount; i++)
        {
            Transform child = TrainStationPassengersManager.Instance.transform.GetChild(i);
            var citypos = new CityPositions();
            // Drops the first seven characters of the child's name, so a name shorter than seven
            // characters throws.
            citypos.city = child.name.Remove(0, 7);
            // The offset is added only once, here, so later changes to the offset do not reach the
            // stored positions.
            citypos.position = child.transform.position + MGStreamManager.positionOffset;
            var option = new Dropdown.OptionData();
            citypos.data = option;
            cities.Add(citypos);
            option.text = citypos.city;
            data.Add(option);
        }
        teleportDropdown.AddOptions(data);
    }

    void OnTeleportValueChanged(int index)
    {
        var pos = Vector3.zero;
        var option = teleportDropdown.options[index];
        for (int i = 0; i < cities.Count; i++)
        {
            // Entries are matched by OptionData reference, not by text, so duplicate city names
            // still resolve correctly; if nothing matches, the position stays at zero.
            if (cities[i].data == option)
            {
                pos = cities[i].position;
                break;
            }
        }
        MGStreamManager.GetInstance().DebugSetPosition(pos);
    }
}
