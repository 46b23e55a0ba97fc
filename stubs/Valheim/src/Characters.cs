// Stand-in for the game's characters: health, damage and death, the player's skills, status
// effects, god mode and model, written from the mod's calls. Each change a player would notice is
// printed by StubWorld.Say.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class HitData
{
    public struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public float GetTotalElementalDamage() => m_fire + m_frost + m_lightning;
        public float GetTotalDamage() =>
            m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
    }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public ZDOID m_attacker;

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public Character GetAttacker() =>
        m_attacker.IsNone() ? null : Character.GetAllCharacters().Find(c => c.GetZDOID() == m_attacker);
}

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public float m_walkSpeed = 1.6f;
    public float m_runSpeed = 7f;
    /// <summary>Base health of the prefab.</summary>
    public float m_health = 10f;
    /// <summary>Stand-in only: what GetBodyArmor returns.</summary>
    public float m_bodyArmor;
    protected ZNetView m_nview;
    private float m_hp, m_maxHp;
    private int m_level = 1;
    private bool m_dead;
    private SEMan m_seman;

    internal string Name => IsPlayer() ? "player" : StubWorld.NameOf(gameObject);

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hp = m_maxHp = m_health;
        m_seman = new SEMan(this);
        s_characters.Add(this);
    }

    public virtual void OnDestroy() => s_characters.Remove(this);

    /// <summary>A copy, so the caller may kill or destroy characters while going through it.</summary>
    public static List<Character> GetAllCharacters() => new List<Character>(s_characters);

    public virtual bool IsPlayer() => false;
    public bool IsDead() => m_dead;
    /// <summary>
    /// IsTeleporting, InCutscene and IsDebugFlying always return false in this stub, whereas the
    /// game reports the character's real teleport, cutscene and debug-flight state.
    /// </summary>
    public bool IsTeleporting() => false;
    public bool InCutscene() => false;
    public bool IsDebugFlying() => false;
    public virtual float GetBodyArmor() => m_bodyArmor;
    public SEMan GetSEMan() => m_seman;
    public int GetLevel() => m_level;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;

    public float GetHealth() => m_hp;
    public float GetMaxHealth() => m_maxHp;

    public void SetMaxHealth(float health)
    {
        if (health != m_maxHp)
            StubWorld.Say($"{Name} max health {StubWorld.F(m_maxHp)} -> {StubWorld.F(health)}");
        m_maxHp = health;
        if (m_hp > health)
            SetHealth(health);
    }

    public void SetHealth(float health)
    {
        health = Mathf.Clamp(health, 0f, m_maxHp);
        if (health != m_hp)
            StubWorld.Say($"{Name} health {StubWorld.F(m_hp)} -> {StubWorld.F(health)}");
        m_hp = health;
    }

    /// <summary>
    /// showText is ignored here; in the game a true value shows the healed amount as floating text.
    /// </summary>
    public void Heal(float hp, bool showText = true)
    {
        if (!m_dead)
            SetHealth(m_hp + hp);
    }

    public void SetLevel(int level)
    {
        if (level != m_level)
            StubWorld.Say($"{Name} level {level}");
        m_level = level;
    }

    public void Damage(HitData hit) => RPC_Damage(ZDOMan.instance?.m_sessionID ?? 0L, hit);

    /// <summary>Every damage goes through here. Health drops by the hit's total; zero kills.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (m_dead || hit == null)
            return;
        if (this is Player player && player.InGodMode())
        {
            StubWorld.Say($"{Name} is hit, no damage (god mode)");
            return;
        }
        // This stub subtracts the raw total with no armour, resistances or blocking, unlike the
        // game, which reduces the hit before it lowers health.
        SetHealth(m_hp - hit.GetTotalDamage());
        if (m_hp <= 0f)
            OnDeath();
    }

    /// <summary>Drops fall and the object is destroyed; a dead player stays, with IsDead true.</summary>
    private void OnDeath()
    {
        m_dead = true;
        StubWorld.Say($"{Name} died");
        GetComponent<CharacterDrop>()?.OnDeath();
        if (!IsPlayer())
            Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    protected Inventory m_inventory;

    protected override void Awake()
    {
        base.Awake();
        m_inventory = new Inventory();
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>Takes amount off the item and drops it in front as an item on the ground.</summary>
    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (inventory == null || item == null || amount <= 0 || !inventory.GetAllItems().Contains(item))
            return false;
        amount = Math.Min(amount, item.m_stack);
        var dropped = item.Clone();
        dropped.m_stack = amount;
        item.m_stack -= amount;
        if (item.m_stack <= 0)
            inventory.GetAllItems().Remove(item);
        StubWorld.Say($"inventory -{amount} {item.m_shared.m_name} (dropped)");
        if (item.m_dropPrefab != null)
        {
            var go = Instantiate(item.m_dropPrefab, transform.position + transform.forward + Vector3.up, Quaternion.identity);
            go.GetComponent<ItemDrop>().m_itemData = dropped;
        }
        return true;
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    /// <summary>Stand-in only: what GetCurrentBiome returns.</summary>
    public Heightmap.Biome m_biome = Heightmap.Biome.Meadows;
    private Skills m_skills;
    private bool m_godMode;
    private int m_modelIndex;
    private float m_stamina = 100f;
    private readonly float m_maxStamina = 100f;
    private float m_shownRunSpeed = 7f;

    /// <summary>Prints a change of the run speed, which the player notices.</summary>
    private void Update()
    {
        if (m_runSpeed != m_shownRunSpeed)
            StubWorld.Say($"player run speed {StubWorld.F(m_shownRunSpeed)} -> {StubWorld.F(m_runSpeed)}");
        m_shownRunSpeed = m_runSpeed;
    }

    protected override void Awake()
    {
        base.Awake();
        m_skills = new Skills();
        s_players.Add(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this)
            m_localPlayer = null;
        base.OnDestroy();
    }

    public static List<Player> GetAllPlayers() => new List<Player>(s_players);

    public override bool IsPlayer() => true;
    /// <summary>
    /// Always false in this stub, unlike the game, where it is true while the player sleeps in a
    /// bed.
    /// </summary>
    public bool IsSleeping() => false;
    /// <summary>
    /// A fixed name in this stub; the game returns the name from the player's profile.
    /// </summary>
    public string GetPlayerName() => "Viking";
    public long GetPlayerID() => ZDOMan.instance?.m_sessionID ?? 0L;
    public Skills GetSkills() => m_skills;
    public Heightmap.Biome GetCurrentBiome() => m_biome;
    public bool InGodMode() => m_godMode;
    public float GetStamina() => m_stamina;
    public float GetMaxStamina() => m_maxStamina;
    public int GetPlayerModel() => m_modelIndex;

    public void SetGodMode(bool god)
    {
        m_godMode = god;
        StubWorld.Say($"player god mode {(god ? "on" : "off")}");
    }

    public void SetPlayerModel(int index)
    {
        if (index != m_modelIndex)
            StubWorld.Say($"player model {m_modelIndex} -> {index}");
        m_modelIndex = index;
    }

    public void AddStamina(float v)
    {
        var stamina = Mathf.Clamp(m_stamina + v, 0f, m_maxStamina);
        if (stamina != m_stamina)
            StubWorld.Say($"player stamina {StubWorld.F(m_stamina)} -> {StubWorld.F(stamina)}");
        m_stamina = stamina;
    }

    public void Message(MessageHud.MessageType type, string msg, int amount = 0) => MessageHud.instance?.ShowMessage(type, msg, amount);
}

public class Skills
{
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic,
        Unarmed, Pickaxes, WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Ride, All
    }

    public class SkillDef
    {
        public SkillType m_skill;
    }

    public class Skill
    {
        public SkillDef m_info;
        public float m_level;
    }

    /// <summary>A new player has used Run, Jump and Swim a little.</summary>
    private readonly List<Skill> m_skills = new[] { SkillType.Run, SkillType.Jump, SkillType.Swim }
        .Select(t => new Skill { m_info = new SkillDef { m_skill = t }, m_level = 1f }).ToList();

    public List<Skill> GetSkillList() => new List<Skill>(m_skills);

    public void CheatRaiseSkill(string name, float value, bool showMessage = true)
    {
        if (!Enum.TryParse(name, true, out SkillType type) || type == SkillType.None || type == SkillType.All)
        {
            StubWorld.Say($"skill not found: {name}");
            return;
        }
        var skill = m_skills.Find(s => s.m_info.m_skill == type);
        if (skill == null)
            m_skills.Add(skill = new Skill { m_info = new SkillDef { m_skill = type } });
        skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
        StubWorld.Say($"player skill {type} +{StubWorld.F(value)} = {StubWorld.F(skill.m_level)}");
    }
}

public class StatusEffect : UnityEngine.Object
{
}

public class SEMan
{
    private readonly Character m_character;
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character) { m_character = character; }

    /// <summary>Adds the ObjectDB effect of that name hash; null when there is none.</summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false)
    {
        var effect = ObjectDB.instance?.GetStatusEffect(nameHash);
        if (effect == null)
            return null;
        if (!m_statusEffects.Contains(effect))
            m_statusEffects.Add(effect);
        StubWorld.Say($"{m_character.Name} status effect {effect.name}");
        return effect;
    }

    public void RemoveAllStatusEffects()
    {
        m_statusEffects.Clear();
        StubWorld.Say($"{m_character.Name} status effects cleared");
    }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
    }

    public List<Drop> m_drops = new List<Drop>();
    private bool m_dropsEnabled = true;

    public void SetDropsEnabled(bool enabled) => m_dropsEnabled = enabled;

    internal void OnDeath()
    {
        if (!m_dropsEnabled)
            return;
        foreach (var drop in m_drops.Where(d => d.m_prefab != null))
        {
            // Every listed drop always spawns here with exactly m_amountMin in its stack, whereas
            // the game rolls each drop's chance and an amount between its minimum and maximum.
            var go = Instantiate(drop.m_prefab, transform.position + Vector3.up, Quaternion.identity);
            var item = go.GetComponent<ItemDrop>();
            if (item != null)
                item.m_itemData.m_stack = drop.m_amountMin;
        }
    }
}
