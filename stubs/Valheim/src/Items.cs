// Stand-in for the game's items, inventory, projectiles and building pieces, written from the
// mod's calls. Each change a player would notice is printed by StubWorld.Say.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public class SharedData
    {
        public string m_name = "";
        public int m_maxStackSize = 1;
        public float m_maxDurability = 100f;
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public float m_durability = 100f;
        public long m_crafterID;
        public string m_crafterName = "";
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        public float GetMaxDurability() => m_shared.m_maxDurability;
    }

    public ItemData m_itemData = new ItemData();

    /// <summary>A spawned copy gets its own item data, not the prefab's.</summary>
    private void Awake() => m_itemData = m_itemData.Clone();
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_slots = 32;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool CanAddItem(GameObject prefab, int stack = -1) => prefab != null && m_inventory.Count < m_slots;

    /// <summary>Adds a new stack of the ObjectDB item of that name; null when there is none.</summary>
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName)
    {
        var prefab = ObjectDB.instance?.GetItemPrefab(name);
        if (prefab == null || m_inventory.Count >= m_slots)
            return null;
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_stack = stack;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        item.m_durability = item.GetMaxDurability();
        m_inventory.Add(item);
        StubWorld.Say($"inventory +{stack} {name}");
        return item;
    }
}

public class Fish : MonoBehaviour
{
    public bool IsOutOfWater() =>
        ZoneSystem.instance == null || ZoneSystem.instance.GetSolidHeight(transform.position) >= ZoneSystem.instance.m_waterLevel;
}

public interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
}

/// <summary>
/// Flies in a straight line from Setup on and hits the ground (y = 0): spawns m_spawnOnHit and
/// damages what is within m_aoe (or 1 unit). Gone after m_ttl seconds without a hit.
/// </summary>
public class Projectile : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_aoe;
    public GameObject m_spawnOnHit;
    public float m_ttl = 5f;
    private Character m_owner;
    private Vector3 m_vel;
    private bool m_launched;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_launched = true;
        StubWorld.Say($"{StubWorld.NameOf(gameObject)} launched at {velocity}");
    }

    private void Update()
    {
        if (!m_launched)
            return;
        transform.position += m_vel * Time.deltaTime;
        m_ttl -= Time.deltaTime;
        if (transform.position.y <= 0f)
            OnHit(new Vector3(transform.position.x, 0f, transform.position.z));
        else if (m_ttl <= 0f)
            Destroy(gameObject);
    }

    private void OnHit(Vector3 point)
    {
        StubWorld.Say($"{StubWorld.NameOf(gameObject)} hit at {point}");
        if (m_spawnOnHit != null)
            Instantiate(m_spawnOnHit, point, Quaternion.identity);
        var radius = m_aoe > 0f ? m_aoe : 1f;
        foreach (var c in Character.GetAllCharacters())
        {
            if (c != m_owner && Vector3.Distance(c.transform.position, point) <= radius)
                c.Damage(NewHit(point));
        }
        foreach (var piece in FindObjectsOfType<WearNTear>())
        {
            if (Vector3.Distance(piece.transform.position, point) <= radius)
                piece.Damage(NewHit(point));
        }
        Destroy(gameObject);
    }

    private HitData NewHit(Vector3 point) =>
        new HitData { m_damage = m_damage, m_point = point, m_attacker = m_owner != null ? m_owner.GetZDOID() : ZDOID.None };
}

public class Piece : MonoBehaviour
{
    /// <summary>The player id kept under "creator" in the ZDO; 0 for pieces no player built.</summary>
    public long GetCreator()
    {
        var nview = GetComponent<ZNetView>();
        return nview != null && nview.IsValid() ? nview.GetZDO().GetLong("creator") : 0L;
    }
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;
    private Piece m_piece;
    private float m_hp;

    private void Awake()
    {
        m_piece = GetComponent<Piece>();
        m_hp = m_health;
    }

    public void Damage(HitData hit) => RPC_Damage(ZDOMan.instance?.m_sessionID ?? 0L, hit);

    /// <summary>Every damage goes through here. The piece breaks at zero.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_hp <= 0f || hit == null)
            return;
        var hp = Mathf.Max(0f, m_hp - hit.GetTotalDamage());
        StubWorld.Say($"{StubWorld.NameOf(gameObject)} health {StubWorld.F(m_hp)} -> {StubWorld.F(hp)}");
        m_hp = hp;
        if (m_hp <= 0f)
        {
            StubWorld.Say($"{StubWorld.NameOf(gameObject)} broke");
            Destroy(gameObject);
        }
    }
}
