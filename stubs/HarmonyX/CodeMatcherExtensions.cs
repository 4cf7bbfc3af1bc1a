// Stand-in for the HarmonyX CodeMatcher members the plugin's transpilers call and Lib.Harmony 2.4.3
// lacks (BepInEx ships HarmonyX, which can't be had here). Each hands on to Lib.Harmony's own
// member; like HarmonyX, a search starts at the current position and a failed match leaves the
// matcher invalid.
using System;

namespace HarmonyLib
{
    public static class CodeMatcherExtensions
    {
        /// <summary>
        /// Searches forward; on a match the position is the match's first instruction, or its last
        /// when useEnd is true.
        /// </summary>
        public static CodeMatcher MatchForward(this CodeMatcher matcher, bool useEnd, params CodeMatch[] matches) =>
            useEnd ? matcher.MatchEndForward(matches) : matcher.MatchStartForward(matches);

        /// <summary>
        /// Searches backward; on a match the position is the match's first instruction, or its last
        /// when useEnd is true.
        /// </summary>
        public static CodeMatcher MatchBack(this CodeMatcher matcher, bool useEnd, params CodeMatch[] matches) =>
            useEnd ? matcher.MatchEndBackwards(matches) : matcher.MatchStartBackwards(matches);

        /// <summary>
        /// Runs action on the matcher only when condition holds, and returns the matcher so the
        /// chain goes on either way.
        /// </summary>
        public static CodeMatcher If(this CodeMatcher matcher, Func<CodeMatcher, bool> condition, Action<CodeMatcher> action)
        {
            if (condition(matcher))
            {
                action(matcher);
            }

            return matcher;
        }
    }
}
