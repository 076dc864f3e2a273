// Stand-in for the bow plug-in that this one patches, found by name only: its driver builds the nocked arrow.
using System.Collections.Generic;
using UnityEngine;

namespace QuickMod.BowString;

public class BowDrawDriver : MonoBehaviour
{
    public static readonly List<BowDrawDriver> ActiveDrivers = new();

    // Behind a model at its authored size.
    private static readonly Vector3 NockOffset = new(0f, 0f, -0.5f);

    public GameObject arrow;
    public Vector3 arrowBack;

    private void Awake() => ActiveDrivers.Add(this);

    private void OnDestroy() => ActiveDrivers.Remove(this);

    // The model is a copy, so whatever is done to it leaves the prefab as it was.
    public void BuildArrow(GameObject prefab)
    {
        ClearArrow();
        arrow = new GameObject("NockedArrow");
        arrow.transform.SetParent(transform);
        Instantiate(prefab, arrow.transform);
        arrowBack = NockOffset;
    }

    public void ClearArrow()
    {
        if (arrow) Destroy(arrow);
        arrow = null;
    }
}
