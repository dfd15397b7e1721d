/*
 * Holds Inspector-assigned prefab references: one subscription promo prefab and an array of promo
 * prefabs.
 */
using UnityEngine;

public class ResourceManager : MonoBehaviour
{
    public GameObject SubscriptionPromoPrefab;
    public GameObject[] PromoPrefabs;
}
