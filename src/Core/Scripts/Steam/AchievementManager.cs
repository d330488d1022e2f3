/*
 * Unlocks Steam achievements from the state of Yarn dialogue variables. On Start it subscribes to
 * the variable storage's OnSetValue event, and each time a variable is set it re-checks all
 * achievement conditions against the stored boolean variables. Conditions read variables through
 * IsVariableTrue, and unlocks go through CheckAndSetSteamAchievement, which remembers names
 * already handled so each is attempted once per component instance. GetAchievements separately
 * reports the Steam status of the eleven known achievement names as text.
 */
namespace Core.Scripts.Steam
{
    using System.Collections.Generic;
    using Steamworks;
    using UnityEngine;
    using Yarn;
    using Yarn.Unity;

    public class AchievementManager : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before Start runs, since Start subscribes to its event.
        /// </summary>
        public InMemoryVariableStorage variableStorage;

        /// <summary>
        /// Names of achievements already handled by this instance. It starts empty in each new
        /// instance, so after a reload the Steam status check is what stops an achievement from
        /// being set again.
        /// </summary>
        private HashSet<string> achievements = new HashSet<string>();

        #region Unity lifecycle

        private void Start()
        {
            // Variables set before this subscription trigger no check until the next set.
            variableStorage.OnSetValue += VariableStorage_OnSetValue;
        }

        #endregion

        /// <summary>
        /// Both parameters are ignored, so a change to any variable re-evaluates every condition.
        /// </summary>
        private void VariableStorage_OnSetValue(string variablename, Value value)
        {
            // Returning here adds nothing to the achievements set, so conditions that are already
            // met unlock on the first set after Steam initializes.
            if (!SteamManager.Initialized)
                return;
            if (IsVariableTrue("$the_last_train"))
            {
                CheckAndSetSteamAchievement("THE_LAST_TRAIN");
            }

            if (IsVariableTrue("$the_very_last_train"))
            {
                CheckAndSetSteamAchievement("THE_VERY_LAST_TRAIN");
            }

            bool all_normal_npc_talked = true;
            // Requires $talk_npc_normal_1 through $talk_npc_normal_20 all to be true, and stops at
            // the first one that is false or missing.
            for (int i = 1; i <= 20; i++)
            {
                if (!IsVariableTrue("$talk_npc_normal_" + i))
                {
                    all_normal_npc_talked = false;
                    break;
                }
            }

            if (all_normal_npc_talked)
            {
                CheckAndSetSteamAchievement("EAVESDROPPER");
            }

            bool all_ghost_npc_talked = true;
            for (int i = 1; i <= 34; i++)
            {
                if (!IsVariableTrue("$talk_npc_ghost_" + i))
                {
                    all_ghost_npc_talked = false;
                    break;
                }
            }
            if (all_ghost_npc_talked)
            {
                CheckAndSetSteamAchievement("GHOST_WHISPERER");
            }

            if (IsVariableTrue("$meet_chef"))
            {
                CheckAndSetSteamAchievement("A_MEAL_TO_REMEMBER");
            }

            if (IsVariableTrue("$meet_baby"))
            {
                CheckAndSetSteamAchievement("OH_BABY");
            }

            if (IsVariableTrue("$meet_tree"))
            {
                CheckAndSetSteamAchievement("WISDOM_COMES_WITH_AGE");
            }

            if (IsVariableTrue("$meet_ending_cat"))
            {
                CheckAndSetSteamAchievement("NINE_LIVES_ARENT_ENOUGH");
            }

            if (IsVariableTrue("$bad_ending"))
            {
                CheckAndSetSteamAchievement("IM_AFRAID_OF_GHOSTS");
            }

            if (IsVariableTrue("$good_ending"))
            {
                CheckAndSetSteamAchievement("LIFE_IS_WORTH_LIVING");
            }

            for (int i = 1; i <= 34; i++)
            {
                if (!IsVariableTrue("$talk_npc_ghost_" + i))
                {
                    all_ghost_npc_talked = false;
                    break;
                }
            }
            if (all_ghost_npc_talked)
            {
                CheckAndSetSteamAchievement("GHOST_WHISPERER");
            }

            // Only animals 1, 2, 3, 5 and 9 are required.
            if (IsVariableTrue("$pet_animal_1") && IsVariableTrue("$pet_animal_2") && IsVariableTrue("$pet_animal_3") && IsVariableTrue("$pet_animal_5") && IsVariableTrue("$pet_animal_9"))
            {
                CheckAndSetSteamAchievement("LOVE_KNOWS_NO_BOUNDS");
            }
        }

        /// <summary>
        /// Static and queries Steam directly, without checking SteamManager.Initialized. It returns
        /// one line per name, such as "OH_BABY = True".
        /// </summary>
        public static string GetAchievements()
        {
            List<string> achievements_list = new List<string> { "THE_LAST_TRAIN", "THE_VERY_LAST_TRAIN", "EAVESDROPPER", "GHOST_WHISPERER", "A_MEAL_TO_REMEMBER", "OH_BABY", "WISDOM_COMES_WITH_AGE", "NINE_LIVES_ARENT_ENOUGH", "IM_AFRAID_OF_GHOSTS", "LIFE_IS_WORTH_LIVING", "LOVE_KNOWS_NO_BOUNDS" };
            string log = "";
            for (int i = 0; i < achievements_list.Count; i++)
            {
                SteamUserStats.GetAchievement(achievements_list[i], out bool achievementStatus);
                log += achievements_list[i] + " = " + achievementStatus + "\n";
            }
            return log;
        }

        private bool IsVariableTrue(string variableName)
        {
            // The key is checked first so a missing variable counts as false instead of throwing.
            if (variableStorage.variables.ContainsKey(variableName) && variableStorage.variables[variableName].AsBool)
            {
                return true;
            }
            return false;
        }

        private void CheckAndSetSteamAchievement(string achievement)
        {
            // A name is recorded before the Steam calls, so a name is never attempted twice by the
            // same instance.
            if (achievements.Contains(achievement))
                return;
            achievements.Add(achievement);
            Debug.Log("Achievement:" + achievement);
            // Reads the current unlock status so that SetAchievement is called only for
            // achievements not yet unlocked.
            SteamUserStats.GetAchievement(achievement, out bool achievementStatus);
            if (!achievementStatus)
                SteamUserStats.SetAchievement(achievement);
        }
    }
}
