/*
 * Drives the mod's console commands through ModWorld.Run against the stub world, then checks what
 * a player would see: spawned objects found by prefab name, player state, weather, and the
 * "[game]" lines the stubs print. Every test begins with Fresh, which starts a world through
 * ModWorld.Start and then applies a settings JSON. Timed commands are checked by stepping
 * fixed-length frames with ModWorld.Frames and comparing state on either side of the duration the
 * command was given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EventsIO;
using UnityEngine;
using valheim_mod;
using Xunit;

/// <summary>
/// Each console command through its default path (isAllPlayers: a routed RPC that this peer
/// receives too), the summoned enemies' rules and the two damage patches, seen as the player sees them.
/// </summary>
public class ModCommandsTests
{
    /// <summary>
    /// Tests that need a setting, such as the summon timer or the building modifier, pass it here
    /// as JSON; the rest pass "{}".
    /// </summary>
    private static Player Fresh(string settings = "{}")
    {
        var player = ModWorld.Start();
        ModWorld.UseSettings(settings);
        return player;
    }

    /// <summary>
    /// Unity gives instantiated objects a "(Clone)" suffix, so names are compared without it.
    /// </summary>
    private static string Name(GameObject go) => go.name.Replace("(Clone)", "");

    /// <summary>
    /// Only objects with a ZNetView are found, which covers every prefab built from prefabs.data,
    /// because Load adds a ZNetView to each one.
    /// </summary>
    private static List<GameObject> Objects(string prefab) =>
        Object.FindObjectsOfType<ZNetView>().Select(v => v.gameObject).Where(g => Name(g) == prefab).ToList();

    /// <summary>
    /// Players are left out, so the counts cover spawned characters only.
    /// </summary>
    private static List<Character> Spawns(string prefab) =>
        Character.GetAllCharacters().Where(c => !c.IsPlayer() && Name(c.gameObject) == prefab).ToList();

    private static T Spawn<T>(string prefab, Vector3 pos) where T : Component =>
        Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), pos, Quaternion.identity).GetComponent<T>();

    private static ZDO Zdo(Component c) => c.GetComponent<ZNetView>().GetZDO();

    private static bool Near(Vector3 a, Vector3 b, float range = 0.01f) => Vector3.Distance(a, b) <= range;

    /// <summary>
    /// Single throws when the skill is absent, so a skill the command never added fails the test
    /// instead of reading as zero.
    /// </summary>
    private static float Skill(Player p, Skills.SkillType type) =>
        p.GetSkills().GetSkillList().Single(s => s.m_info.m_skill == type).m_level;

    /// <summary>
    /// Reads the private m_huds dictionary of EnemyHud through reflection. The non-generic indexer
    /// gives null for a character that has no hud, so the test then fails with a null reference.
    /// </summary>
    private static UnityEngine.UI.Text Hud(Character c) => ((EnemyHud.HudData)((IDictionary)typeof(EnemyHud)
        .GetField("m_huds", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(EnemyHud.instance))[c]).m_name;

    // ---- one test per command ----

    [Fact]
    public void CustomSpawn_SpawnsNamedEnemiesOfItsLevelHealthAndDamageNearThePlayer()
    {
        var p = Fresh();
        // The second argument is the viewer name. Each boar must carry it as m_name and as the
        // custom_name record, store the player's name as PlayerNameSpawn, and store the last two
        // numbers as its attack damage range.
        Assert.True(ModWorld.Run("custom_spawn Boar 2 2 2 5 10", "ann"));
        var boars = Spawns("Boar");
        Assert.Equal(2, boars.Count);
        foreach (var boar in boars)
        {
            Assert.Equal(2, boar.GetLevel());
            Assert.Equal(40f, boar.GetMaxHealth());
            Assert.Equal("ann", boar.m_name);
            Assert.True(Near(boar.transform.position, p.transform.position, 8f));
            var zdo = Zdo(boar);
            Assert.Equal("ann", zdo.GetString("custom_name"));
            Assert.Equal("Viking", zdo.GetString("PlayerNameSpawn"));
            Assert.Equal(5f, zdo.GetFloat("min_attack_damage"));
            Assert.Equal(10f, zdo.GetFloat("max_attack_damage"));
        }
    }

    [Fact]
    public void CustomSpawnAnimal_SpawnsOnlyAnimalsOfTheList()
    {
        Fresh();
        // Troll is not on the animal list, so the command returns false and spawns nothing.
        Assert.False(ModWorld.Run("custom_spawn_animal Troll 1"));
        Assert.True(ModWorld.Run("custom_spawn_animal Deer 2", "ann"));
        Assert.Empty(Spawns("Troll"));
        Assert.Equal(new[] { "ann", "ann" }, Spawns("Deer").Select(d => Zdo(d).GetString("custom_name")));
    }

    [Fact]
    public void SpawnInWater_SpawnsNamedEnemiesInTheWater()
    {
        Fresh();
        // In the stub world water lies only where x exceeds 20 within 30 units of the origin, and
        // the position check relies on that.
        Assert.True(ModWorld.Run("spawn_in_water Neck 2 1", "ann"));
        var necks = Spawns("Neck");
        Assert.Equal(2, necks.Count);
        Assert.All(necks, n => Assert.True(n.transform.position.x > 20f && n.m_name == "ann"));
    }

    [Fact]
    public void ChangeModel_SwitchesThePlayerModel()
    {
        var p = Fresh();
        Assert.True(ModWorld.Run("change_model"));
        Assert.Equal(1, p.GetPlayerModel());
        // A second run switches the model back, so the command toggles between 0 and 1.
        ModWorld.Run("change_model");
        Assert.Equal(0, p.GetPlayerModel());
    }

    [Fact]
    public void KillAll_KillsEveryCharacterButPlayersWithAnEffect()
    {
        var p = Fresh();
        Spawn<Character>("Troll", new Vector3(3f, 0f, 0f));
        Spawn<Character>("Deer", new Vector3(-3f, 0f, 0f));
        Assert.True(ModWorld.Run("kill_all"));
        // Only the player is left alive, and the two ghost-death effects are one for each killed
        // character.
        Assert.Equal(new Character[] { p }, Character.GetAllCharacters());
        Assert.False(p.IsDead());
        Assert.Equal(2, Objects("vfx_ghost_death").Count);
    }

    [Fact]
    public void GodMod_MakesThePlayerGodWithAFollowingShieldForItsTime()
    {
        var p = Fresh();
        // The duration is in milliseconds: god mode still holds after 9 one-second frames and is
        // gone after 11.
        Assert.True(ModWorld.Run("god_mod 10000"));
        Assert.True(p.InGodMode());
        // The player is moved so the test can show that the shield follows it, 0.85 above the new
        // position.
        p.transform.position = new Vector3(5f, 0f, 0f);
        ModWorld.Frames(9, 1f);
        Assert.True(p.InGodMode());
        Assert.True(Near(Objects("vfx_GoblinShield").Single().transform.position, new Vector3(5f, 0.85f, 0f)));
        ModWorld.Frames(2, 1f);
        Assert.False(p.InGodMode());
        Assert.Empty(Objects("vfx_GoblinShield"));
    }

    [Fact]
    public void Weather_ForcesTheWeatherForItsTime_SnowInTheMountains()
    {
        var p = Fresh();
        // 20000 ms ends inside 21 one-second frames, after which the forced weather is cleared to
        // empty.
        Assert.True(ModWorld.Run("weather Rain 20000"));
        Assert.Equal("Rain", EnvMan.instance.m_debugEnv);
        ModWorld.Frames(21, 1f);
        Assert.Equal("", EnvMan.instance.m_debugEnv);
        // In the Mountain biome the requested ThunderStorm is replaced by SnowStorm.
        p.m_biome = Heightmap.Biome.Mountain;
        ModWorld.Run("weather ThunderStorm 1000");
        Assert.Equal("SnowStorm", EnvMan.instance.m_debugEnv);
    }

    [Fact]
    public void WeatherRoots_SpawnsNamedRootsAroundThePlayerUntilItsTimeEnds()
    {
        var p = Fresh();
        // Seeding Unity's generator makes the random parts of the run repeat from one run to the
        // next, which the range of 4 to 6 roots assumes.
        Random.InitState(1);
        Assert.True(ModWorld.Run("weather_roots 15000", "ann"));
        Assert.Equal("GDKing", EnvMan.instance.m_debugEnv);
        ModWorld.Frames(8, 1f);
        var roots = Spawns("TentaRoot");
        Assert.InRange(roots.Count, 4, 6);
        Assert.All(roots, r => Assert.True(r.m_name == "ann" && Near(r.transform.position, p.transform.position, 17f)));
        ModWorld.Frames(8, 1f);
        Assert.Equal("", EnvMan.instance.m_debugEnv);
        // By 16 seconds the 15000 ms time has ended and the weather is cleared; ten more seconds
        // must add no roots.
        var count = Spawns("TentaRoot").Count;
        ModWorld.Frames(10, 1f);
        Assert.Equal(count, Spawns("TentaRoot").Count);
    }

    [Theory]
    [InlineData("acid_rain 15000", "Bonemass", "bonemass_throw_projectile")]
    [InlineData("meteor_rain 15000", "Ashrain", "projectile_meteor")]
    public void Rain_SetsItsWeatherAndFiresItsProjectilesUntilItsTimeEnds(string line, string weather, string projectile)
    {
        Fresh();
        Random.InitState(2);
        var output = ModWorld.Output(() =>
        {
            Assert.True(ModWorld.Run(line));
            Assert.Equal(weather, EnvMan.instance.m_debugEnv);
            // Sixteen one-second frames pass the 15000 ms duration, so the weather must be empty
            // again after this block.
            ModWorld.Frames(16, 1f);
        });
        Assert.Equal("", EnvMan.instance.m_debugEnv);
        Assert.Contains($"[game] {projectile} launched", output);
        // Twenty more frames after the end must print no spawn of the projectile.
        Assert.DoesNotContain("spawned " + projectile, ModWorld.Output(() => ModWorld.Frames(20, 1f)));
    }

    [Fact]
    public void StatusEffect_GivesThePlayerTheNamedEffect()
    {
        Fresh();
        // A name with no ObjectDB effect makes the command return false.
        Assert.False(ModWorld.Run("status_effect Nothing"));
        Assert.Contains("[game] player status effect Rested", ModWorld.Output(() => Assert.True(ModWorld.Run("status_effect Rested"))));
    }

    [Fact]
    public void StatusEffectClear_TakesThePlayersEffectsAway()
    {
        var p = Fresh();
        // The player gets an effect first so that the clear has something to remove; the assertion
        // reads the stub's printed line.
        p.GetSEMan().AddStatusEffect("Wet".GetStableHashCode());
        Assert.Contains("[game] player status effects cleared", ModWorld.Output(() => Assert.True(ModWorld.Run("status_effect_clear"))));
    }

    [Theory]
    [InlineData("status_effect_poison", "oozebomb_explosion", 0f)]
    [InlineData("status_effect_burning", "aoe_nova", 0f)]
    [InlineData("spawn_fx vfx_ghost_death", "vfx_ghost_death", 1f)]
    [InlineData("spawn_single_fx vfx_offering", "vfx_offering", 1f)]
    [InlineData("spawn_damage_fx aoe_nova", "aoe_nova", 1f)]
    [InlineData("test_spawn_projectile projectile_meteor", "projectile_meteor", 1f)]
    public void Effect_SpawnsItsPrefabAtThePlayer(string line, string prefab, float height)
    {
        var p = Fresh();
        // The player is moved off the origin so the prefab must appear at the player. The expected
        // height is 0 for the two status-effect commands and 1 for the others.
        p.transform.position = new Vector3(5f, 0f, -3f);
        Assert.True(ModWorld.Run(line));
        Assert.True(Near(Objects(prefab).Single().transform.position, new Vector3(5f, height, -3f)));
    }

    [Fact]
    public void SpawnMeteor_FiresAMeteorWhoseHitUsesTheOwnersDamage()
    {
        var p = Fresh();
        Random.InitState(3);
        var output = ModWorld.Output(() =>
        {
            Assert.True(ModWorld.Run("spawn_meteor projectile_meteor"));
            Assert.InRange(Objects("projectile_meteor").Single().transform.position.y, 20f, 30f);
            ModWorld.FramesUntil(() => Objects("projectile_meteor").Count == 0, 0.5f);
        });
        Assert.Contains("[game] projectile_meteor hit", output);
        // 8-12 physical and 8-12 elemental (no armour) instead of the meteor's own 40.
        Assert.InRange(p.GetMaxHealth() - p.GetHealth(), 16f, 24f);
    }

    [Fact]
    public void RepairAll_RepairsTheInventory()
    {
        var p = Fresh();
        var sword = p.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "SwordIron");
        // The sword starts at 40 durability, set in StubWorld.Start, and repair must raise it to
        // GetMaxDurability.
        Assert.True(ModWorld.Run("repair_all"));
        Assert.Equal(sword.GetMaxDurability(), sword.m_durability);
    }

    [Fact]
    public void GiveItem_DropsTheItemsInFrontOfThePlayer()
    {
        var p = Fresh();
        // 70 Wood at quality 2 comes down as two drops of 50 and 20, so one stack holds at most
        // 50. The player's own 20 Wood stays in the inventory.
        Assert.True(ModWorld.Run("give_item Wood 70 2", "ann"));
        var drops = Objects("Wood").Select(g => g.GetComponent<ItemDrop>()).ToList();
        Assert.Equal(new[] { 50, 20 }, drops.Select(d => d.m_itemData.m_stack));
        Assert.All(drops, d => Assert.True(d.m_itemData.m_quality == 2 && d.m_itemData.m_crafterName == "ann"
            && Near(d.transform.position, new Vector3(0f, 1f, 3f))));
        Assert.Equal(20, p.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "Wood").m_stack);
    }

    [Fact]
    public void GiveItemInv_PutsTheItemsIntoTheInventory()
    {
        var p = Fresh();
        // Coins go straight into the inventory as one stack of 50, and no ground object appears.
        Assert.True(ModWorld.Run("give_item_inv Coins 50 1", "ann"));
        var coins = p.GetInventory().GetAllItems().Single(i => i.m_shared.m_name == "Coins");
        Assert.Equal(50, coins.m_stack);
        Assert.Equal("ann", coins.m_crafterName);
        Assert.Empty(Objects("Coins"));
    }

    [Fact]
    public void GiveRandomItem_DropsAnItemOfTheGroup()
    {
        Fresh();
        // An unknown group name makes the command return false.
        Assert.False(ModWorld.Run("give_random_item nogroup 1"));
        Assert.True(ModWorld.Run("give_random_item weapons 1", "ann"));
        var item = Object.FindObjectsOfType<ItemDrop>().Single();
        Assert.Contains(Name(item.gameObject), new[] { "SwordIron", "AxeBronze", "Club" });
        Assert.Equal("ann", item.m_itemData.m_crafterName);
    }

    [Fact]
    public void ItemsRain_DropsItemsOfTheListAroundThePlayerEachPeriodForItsTime()
    {
        Fresh();
        // After 15 one-second frames there must be nine drops, each at height 13 and within 30
        // units of the origin; the radius of 30.01 leaves room for rounding.
        Assert.True(ModWorld.Run("items_rain 10 30 1 Wood|Stone|Coins"));
        ModWorld.Frames(15, 1f);
        var drops = Object.FindObjectsOfType<ItemDrop>();
        Assert.Equal(9, drops.Length);
        Assert.All(drops, d => Assert.True(new[] { "Wood", "Stone", "Coins" }.Contains(Name(d.gameObject))
            && d.transform.position.y == 13f && Near(d.transform.position, new Vector3(0f, 13f, 0f), 30.01f)));
    }

    [Fact]
    public void ItemsRemoveDrops_RemovesDropsButLiveFish()
    {
        Fresh();
        Spawn<ItemDrop>("Wood", new Vector3(2f, 0f, 0f));
        Spawn<ItemDrop>("Fish1", new Vector3(0f, 0f, 3f));
        Spawn<ItemDrop>("Fish1", new Vector3(25f, 0f, 0f));
        // Water in the stub covers x above 20 near the origin, since GetSolidHeight(25, 0, 0)
        // gives -3, below the water level of 0. The fish at x = 25 is live in water and stays,
        // while the wood and the fish at z = 3 on dry ground are removed.
        Assert.True(ModWorld.Run("items_removedrops"));
        Assert.Equal(25f, Object.FindObjectsOfType<ItemDrop>().Single().transform.position.x);
    }

    [Fact]
    public void DropInventory_DropsAllItems()
    {
        var p = Fresh();
        // The 20 Wood and the sword from StubWorld.Start must leave the inventory and lie on the
        // ground, the wood as one stack of 20.
        Assert.True(ModWorld.Run("drop_inventory"));
        Assert.Empty(p.GetInventory().GetAllItems());
        Assert.Equal(20, Objects("Wood").Single().GetComponent<ItemDrop>().m_itemData.m_stack);
        Assert.Single(Objects("SwordIron"));
    }

    [Fact]
    public void SpawnRoad_LaysRoadInFrontOfThePlayerEvery400msForItsTime()
    {
        Fresh();
        // The first road piece appears at once, one unit in front of the origin; after ten
        // half-second frames the test expects six in all.
        Assert.True(ModWorld.Run("spawn_road 2000"));
        Assert.True(Near(Objects("paved_road").Single().transform.position, new Vector3(0f, 0f, 1f)));
        ModWorld.Frames(10, 0.5f);
        Assert.Equal(6, Objects("paved_road").Count);
    }

    [Fact]
    public void FullHealAndStamina_FillsHealthAndStamina()
    {
        var p = Fresh();
        // Health drops to 30 and stamina to 10 of 100 before the command fills both.
        p.SetHealth(30f);
        p.AddStamina(-90f);
        Assert.True(ModWorld.Run("full_heal_and_stamina"));
        Assert.Equal(p.GetMaxHealth(), p.GetHealth());
        Assert.Equal(p.GetMaxStamina(), p.GetStamina());
    }

    [Fact]
    public void ChangeSpeed_ChangesThePlayersSpeedForItsTime()
    {
        var p = Fresh();
        // 200 doubles both speeds, run from 7 to 14 and walk from 1.6 to 3.2, for 10000 ms. They
        // still hold at 9 s and are back at 11 s.
        Assert.True(ModWorld.Run("change_speed 200 10000"));
        Assert.Equal(14f, p.m_runSpeed, 3);
        Assert.Equal(3.2f, p.m_walkSpeed, 3);
        ModWorld.Frames(9, 1f);
        Assert.Equal(14f, p.m_runSpeed, 3);
        ModWorld.Frames(2, 1f);
        Assert.Equal(7f, p.m_runSpeed, 3);
        Assert.Equal(1.6f, p.m_walkSpeed, 3);
    }

    [Fact]
    public void PlayerRecall_RunsTheGamesRecallCommand()
    {
        Fresh();
        var output = ModWorld.Output(() =>
        {
            // The captured output also covers two frames after the command, and must contain the
            // console line for recall.
            Assert.True(ModWorld.Run("player_recall"));
            ModWorld.Frames(2);
        });
        Assert.Contains("[game] console: recall", output);
    }

    [Fact]
    public void PlayerAddSkill_RaisesTheSkill()
    {
        var p = Fresh();
        // Run starts at 1 for a new player, so adding 2 gives 3. Bows is absent, so it is created
        // at 0 and reaches 1 when no amount is given.
        Assert.True(ModWorld.Run("player_addskill Run 2"));
        Assert.Equal(3f, Skill(p, Skills.SkillType.Run));
        Assert.True(ModWorld.Run("player_addskill Bows"));
        Assert.Equal(1f, Skill(p, Skills.SkillType.Bows));
    }

    [Fact]
    public void PlayerSkipTime_MovesTheClock1020s()
    {
        Fresh();
        var before = ZNet.instance.GetTimeSeconds();
        Assert.True(ModWorld.Run("player_skiptime"));
        // The clock must move forward by exactly 1020 seconds, compared to three decimal places.
        Assert.Equal(before + 1020, ZNet.instance.GetTimeSeconds(), 3);
    }

    [Fact]
    public void TierCommand_RunsTheCommandOfThePlayersArmourTier()
    {
        var p = Fresh();
        // Builds a tier_command event from viewer ann and runs it through the mod console with
        // ProcessStandardCommand.
        bool Tier() => InteractiveMod.console.RunCommand("tier_command",
            new EventsData { EventID = "tier_enemy", Username = "ann", Lang = "en" }, InteractiveMod.ProcessStandardCommand);
        Assert.True(Tier());
        Assert.Equal("ann", Spawns("Boar").Single().m_name);
        // With no armour the command spawns one Boar named after the viewer; with armour 30 it
        // spawns two Skeletons.
        p.m_bodyArmor = 30f;
        Assert.True(Tier());
        Assert.Equal(2, Spawns("Skeleton").Count);
    }

    // ---- summoned enemies ----

    [Fact]
    public void Summon_IsNamedOnTheHudAndDrainedOverTheTimerDuration()
    {
        // The timer setting is 10, and the troll must be gone between 9 and 12.5 seconds after the
        // spawn.
        Fresh("{\"spawnDeathTimerDuration\": 10}");
        ModWorld.Run("custom_spawn Troll 1", "ann");
        var troll = Spawns("Troll").Single();
        ModWorld.Frames(2, 0.5f);
        Assert.Equal("ann", Hud(troll).text);
        // The game's refresh puts the prefab name back; the mod writes the stored name again.
        Hud(troll).text = "Troll";
        ModWorld.Frames(3, 0.5f);
        Assert.Equal("ann", Hud(troll).text);
        // The count starts at 2.5 for the five half-second frames already run. The loop stops when
        // Unity reports the troll destroyed, or at 30 seconds.
        float time = 2.5f;
        while (troll && time < 30f)
        {
            StubEngine.RunFrame(0.2f);
            time += 0.2f;
        }
        Assert.False(troll);
        Assert.InRange(time, 9f, 12.5f);
    }

    [Fact]
    public void Summon_IsRemovedWhenItsPlayerDiesButAnimals_AndWhenItsPlayerIs80Away()
    {
        var p = Fresh();
        // a character without a network record, listed before the spawns, stops neither check
        var unrecorded = Spawn<Character>("Greydwarf", new Vector3(-3f, 0f, 0f));
        ZDOMan.instance.DestroyZDO(Zdo(unrecorded));
        ModWorld.Run("custom_spawn Troll 1");
        ModWorld.Run("custom_spawn Boar 1");
        Spawn<Character>("Skeleton", new Vector3(3f, 0f, 0f));
        // Health drops to 0 without a kill. After two frames the summoned troll must be removed,
        // while the summoned boar, an animal, and the unsummoned skeleton remain.
        p.SetHealth(0f);
        ModWorld.Frames(2, 1f);
        Assert.Empty(Spawns("Troll"));
        Assert.Single(Spawns("Skeleton"));
        var boar = Spawns("Boar").Single();
        p.SetHealth(50f);
        // The offsets are 79 and then 80 units along x, with y one unit lower, which puts the
        // player about 79.006 and then 80.006 units from the boar in 3D. The boar must stay after
        // the first move and be gone after the second.
        p.transform.position = boar.transform.position + new Vector3(79f, -1f, 0f);
        ModWorld.Frames(2, 1f);
        Assert.True(boar);
        p.transform.position = boar.transform.position + new Vector3(80f, -1f, 0f);
        ModWorld.Frames(2, 1f);
        Assert.False(boar);
        Assert.Single(Spawns("Skeleton"));
    }

    // ---- damage patches ----

    [Fact]
    public void SpawnHitOnPlayer_UsesTheStoredRangeAndArmourCurve_DefaultHitUnchanged()
    {
        var p = Fresh();
        // With armour 10 and a stored range of 5 to 10, the 50-point blunt hit must follow the
        // armour curve instead of its own damage.
        p.m_bodyArmor = 10f;
        ModWorld.Run("custom_spawn Troll 1 1 1 5 10");
        var hit = new HitData { m_attacker = Spawns("Troll").Single().GetZDOID() };
        hit.m_damage.m_blunt = 50f;
        p.Damage(hit);
        // The curve for armour 10 below damage 10: sqrt(damage * 40), from sqrt(200) to 20.
        Assert.InRange(100f - p.GetHealth(), 14.1f, 20f);
        var before = p.GetHealth();
        // A hit from an unsummoned skeleton must pass through unchanged: the stub applies no
        // armour, so 30 blunt costs exactly 30 health.
        hit = new HitData { m_attacker = Spawn<Character>("Skeleton", Vector3.one).GetZDOID() };
        hit.m_damage.m_blunt = 30f;
        p.Damage(hit);
        Assert.Equal(before - 30f, p.GetHealth(), 3);
    }

    [Fact]
    public void SpawnHitOnPlayersBuilding_IsScaledByTheModifier_OthersNot()
    {
        // A modifier of 50 halves the troll's 40 chop on the player's wall, taking it from 200 to
        // 180, while the wall with no creator takes all 40, from 200 to 160.
        var p = Fresh("{\"buildingDamageModifier\": 50}");
        ModWorld.Run("custom_spawn Troll 1");
        var troll = Spawns("Troll").Single().GetZDOID();
        var built = Spawn<WearNTear>("wood_wall", new Vector3(2f, 0f, 0f));
        // Setting creator to the player's ID marks this wall as the player's building.
        Zdo(built).Set("creator", p.GetPlayerID());
        var wild = Spawn<WearNTear>("wood_wall", new Vector3(-2f, 0f, 0f));
        var output = ModWorld.Output(() =>
        {
            foreach (var wall in new[] { built, wild })
            {
                var hit = new HitData { m_attacker = troll };
                hit.m_damage.m_chop = 40f;
                wall.Damage(hit);
            }
        });
        Assert.Contains("[game] wood_wall health 200 -> 180", output);
        Assert.Contains("[game] wood_wall health 200 -> 160", output);
    }
}
