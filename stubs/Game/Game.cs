// Stand-in for the game's own classes that the plug-in reads: the item database and its ammo items.
using System.Collections.Generic;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();

    private void Awake() => instance = this;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public enum ItemType { None, Ammo }

        public class SharedData
        {
            public ItemType m_itemType;
            public Attack m_attack = new();
        }
    }
}

public class Attack
{
    public GameObject m_attackProjectile;
}
