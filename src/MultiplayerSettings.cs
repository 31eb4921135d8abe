/*
 * Asset holding multiplayer tuning values and the rank table. GetRankData picks, among ranks whose
 * xp threshold the player's XP has reached, the one with the highest index, whatever the list
 * order, and returns null when none qualify. For example, ranks at xp 0 (index 0) and xp 100
 * (index 1) give index 1 for 150 XP and index 0 for 50.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerSettings : ScriptableObject {
    public int xpPointsOnDraw;
    [TooltipAttribute("How many seconds we should wait until looking for an opponent of any rank")]
    public int waitForSameRankPlayer = 10;
    public int gridSetupTime = 90;
    public int xpPointsOnWin = 25;
    public int xpPointsOnLoss = -25;

    [Tooltip("In UTC!")]
    [Range(0, 23)] public int weeklyRewardHour = 2;
    [Tooltip("In UTC!")]
    public DayOfWeek weeklyRewardDay;
    [Tooltip("Set unit limit to 10000 regardless of rank")]
    public bool unlimitedUnits;
    [Tooltip("Increase every time game versions cannot play against each other (e.g. new units). Use something different for testing once released")]
    public int version = 1;
    public int maxBettingGold = 1000;

    public List<Rank> ranks = new List<Rank>();

    [Serializable]
    public class Rank
    {
        public int index;
        public int xp;

        public Sprite icon;
        public string description;

        public int unitLimitMin;
        public int unitLimitMax;
        public int winReward;
        public int loseReward;
        public int drawReward;
        public int weeklyReward;
    }

    public Rank GetRankData(int multiplayerXP)
    {
        Rank rankData = null;
        for (int i = 0; i < ranks.Count; i++)
        {
            var rank = ranks[i];

            if (multiplayerXP >= rank.xp)
            {
                if (rankData == null || rank.index > rankData.index)
                {
                    rankData = rank;
                }
            }
        }

        return rankData;
    }
}
