using UnityEngine;

/// <summary>
/// 道具页：每次启用时按 GameManager.items 重建 ItemCard 列表（道具数据在 Resources/Data/Items/&lt;itemKey&gt;）。
/// </summary>
public class ItemPageManager : MonoBehaviour
{
    public Transform itemListParent;
    public GameObject itemCardPrefab;   // 带 ItemCard 及 Name、Quantity、Icon 子物体

    void OnEnable()
    {
        foreach (Transform child in itemListParent) Destroy(child.gameObject);

        foreach (var pair in GameManager.Instance.items)
        {
            var data = Resources.Load<ItemData>("Data/Items/" + pair.Key);
            if (data == null || pair.Value <= 0) continue;

            GameObject card = Instantiate(itemCardPrefab, itemListParent);
            card.name = pair.Key;   // 以道具 key 命名，便于点击
            card.GetComponent<ItemCard>().Setup(data, pair.Value);
        }
    }
}
