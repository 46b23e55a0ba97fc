/*
 * Raises player skills by a given amount. Execute reads a skill name (default "random") and an
 * amount (default 1), then either broadcasts both in a routed RPC or calls SwitchFunc locally.
 * SwitchFunc sends "random" to RaiseRandomSkill, "all" to RaiseAllSkills, and any other name
 * straight to CheatRaiseSkill. The first two draw names from the player's current skill list and
 * raise "Run" when that list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModHelper;
using ModHelper.Interfaces;

namespace valheim_mod.Commands
{
    public class RaiseSkill : IConsoleCommand
    {
        /// <summary>
        /// The constructor assigns this, so it holds the latest instance.
        /// </summary>
        public static RaiseSkill sharedInstance;
        
        //string data = skill name or "random"
        //int data = level to add

        public string Id => "player_addskill";

        public RaiseSkill()
        {
            sharedInstance = this;
        }

        /// <summary>
        /// Names in this list pass validation, as do "random" and "all", which SwitchFunc handles.
        /// </summary>
        readonly string[] skillList = new string[] {
            "Swords",
            "Knives",
            "Clubs",
            "Polearms",
            "Spears",
            "Blocking",
            "Axes",
            "Bows",
            "ElementalMagic",
            "BloodMagic",
            "Unarmed",
            "Pickaxes",
            "WoodCutting",
            "Crossbows",
            "Jump",
            "Sneak",
            "Run",
            "Swim",
            "Fishing",
            "Ride" };

        public bool Execute(IEnumerable<string> args)
        {
            var strIter = args?.GetEnumerator();

            string skill = CommandsArgsReader.ReadString(strIter, "random");
            int lvl = CommandsArgsReader.ReadInt(strIter, 1);

            if (InteractiveMod.Settings.isAllPlayers)
            {
                // The skill is written before the amount, and the handler must read them in that
                // order.
                ZPackage raise_skill = new ZPackage();
                raise_skill.Write(skill);
                raise_skill.Write(lvl);
                ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "telvidex_RaiseSkill", raise_skill);
            }
            else
            {
                SwitchFunc(skill, lvl);

            }
            return true;
        }

        public bool IsValidCommandArgs(IEnumerable<string> args)
        {
            // Only the skill name is checked here; the amount that follows is not range-checked.
            return CommandsValidator.IsValidString(args?.GetEnumerator(), (name) => name == "random" || name == "all" || skillList.Contains(name), true);
        }

        public void SwitchFunc(string skillParam, int lvl)
        {
            switch (skillParam)
            {
                case "random":
                    RaiseRandomSkill(lvl);
                    break;
                case "all":
                    RaiseAllSkills(lvl);
                    break;
                default:
                    // Any other accepted string, such as "Bows" from skillList, is passed on
                    // unchanged as the skill name.
                    RaiseCurrentSkill(skillParam, lvl);
                    break;
            }
        }
        public List<string> GetAvailableSkills()
        {
            var skillsList = GameProxy.CurrentPlayer.GetSkills().GetSkillList();

            // get skill names from skill acronym
            List<string> skills = new List<string>();
            for (int i = 0; i < skillsList.Count; i++)
            {
                // Each entry's m_skill value is turned into its string name, which is the form
                // CheatRaiseSkill receives.
                var name = skillsList[i].m_info.m_skill.ToString();
                skills.Add(name);
            }

            return skills;
        }
        public void RaiseAllSkills(int lvl)
        {
            var skills = GetAvailableSkills();
            if (skills != null && skills.Count > 0)
            {
                foreach (var v in skills)
                {
                    LoggerFactory.Logger.Log($"RaiseAllSkills skill {v}");
                    // Every listed skill gets the same amount, and GetSkills is fetched again for
                    // each name.
                    GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill(v, lvl);
                }
            }
            else
            {
                LoggerFactory.Logger.Log($"RaiseAllSkills skill list is empty raise Run");
                // With an empty list, the "Run" skill is still raised.
                GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill("Run", lvl);
            }
        }
        public void RaiseRandomSkill(int lvl)
        {
            var skills = GetAvailableSkills();
            if (skills != null && skills.Count > 0)
            {
                // One name is drawn from the player's current skill list, so skills outside that
                // list are never chosen.
                string skill = UtilityRandom.GetRandomItemFromList(skills);
                LoggerFactory.Logger.Log($"RaiseRandomSkill skill {skill}");
                GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill(skill, lvl);
            }
            else
            {
                LoggerFactory.Logger.Log($"RaiseRandomSkill skill list is empty raise Run");
                GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill("Run", lvl);
            }
        }

        /// <summary>
        /// Raises exactly the named skill; SwitchFunc uses it for every name other than "random"
        /// and "all".
        /// </summary>
        public void RaiseCurrentSkill(string skill, int lvl)
        {
            LoggerFactory.Logger.Log($"Add 1 lvl to skill {skill}");
            GameProxy.CurrentPlayer.GetSkills().CheatRaiseSkill(skill, lvl);
        }
    }
}
