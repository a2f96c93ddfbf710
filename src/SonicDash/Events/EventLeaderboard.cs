/*
 * Keeps an event's leaderboard as a list with one entry per player id, always sorted from highest
 * score down. CreateFromServerData builds it from server entries, UpdateScore adds or raises
 * single scores, and both merge duplicate ids by keeping the higher score and then re-sort. The
 * index-based getters read from that sorted list, so index 0 is first place. The static save and
 * load pair stores entries by index and rebuilds them through UpdateScore, which applies the same
 * merging and ordering.
 */
using System;
using System.Collections.Generic;
using CTNetTypes;
using UnityEngine;
using Lorsalio.Localisation;

namespace SonicDash.Events 
{
  public class EventLeaderboard
  {
      private List<EventLeaderboardScore> m_leaderboard = null;
      /// <summary>
      /// The rank threshold used for promotion; it stays 4 unless a non-empty server list or saved
      /// data replaces it.
      /// </summary>
      private int m_promotionRank = 4;

    #region save game parameters
      private static string SaveProperty_EventLeaderboardSize               = "Event_LeaderboardSize";
      private static string SaveProperty_EventLeaderboardPlayerId           = "Event_LeaderboardPlayerId";
      private static string SaveProperty_EventLeaderboardPlayerName         = "Event_LeaderboardName";
      private static string SaveProperty_EventLeaderboardPlayerScore        = "Event_LeaderboardScore";
      private static string SaveProperty_EventLeaderboardRankUp             = "Event_LeaderboardRankUp";
    #endregion

    public void CreateFromServerData(EventLeaderboardEntry[] entries, int rankUpThreshold)
    {
        // An empty or null server list clears the board to null and keeps the previous promotion
        // rank.
        if (entries != null && entries.Length > 0)
        {
            m_leaderboard = new List<EventLeaderboardScore>();
            for (int i = 0; i < entries.Length; i++)
            {
                EventLeaderboardEntry serverEntry = entries[i];
                
                // A linear search per entry merges repeated player ids, so 100 entries can take up
                // to about 5,000 comparisons.
                EventLeaderboardScore scoreEntry = m_leaderboard.Find( delegate(EventLeaderboardScore x) { return x.PlayerId == serverEntry.PlayerId;});
                
                if (scoreEntry == null)
                {
                    EventLeaderboardScore newEntry = new EventLeaderboardScore(serverEntry);
                    m_leaderboard.Add(newEntry);
                }
                else
                {
                    // If this player happens to have 2 scores in the leaderboard keep the highest
                    scoreEntry.Score = Math.Max(scoreEntry.Score, serverEntry.Score);
                }
            }
            
            m_promotionRank = rankUpThreshold;
            
            // SortLeaderboard orders by descending score, so index 0 holds the best score.
            m_leaderboard.Sort(SortLeaderboard);
        }
        else
        {
            m_leaderboard = null;
        }
    }

    /// <summary>
    /// Scores only rise: sending 80 for a player with 120 keeps 120. The name is set only when the
    /// entry is created, and the board is re-sorted on every call.
    /// </summary>
    public void UpdateScore(long playerId, long newScore, string playerName = null)
    {
        if (m_leaderboard == null)
        {
            // Created lazily, so scores can be recorded even when the server sent no leaderboard.
            m_leaderboard = new List<EventLeaderboardScore>();
        }

        EventLeaderboardScore scoreEntry = m_leaderboard.Find( delegate(EventLeaderboardScore x) { return x.PlayerId == playerId;});
        
        if (scoreEntry == null)
        {
            EventLeaderboardEntry entry = new EventLeaderboardEntry();
            entry.Score = newScore;
            entry.PlayerId = playerId;
            entry.Name = playerName;
            
            EventLeaderboardScore newEntry = new EventLeaderboardScore(entry);
            m_leaderboard.Add(newEntry);
        }
        else
        {
            scoreEntry.Score = Math.Max(newScore, scoreEntry.Score);
        }

        m_leaderboard.Sort(SortLeaderboard);
    }
    
    public int GetRanking(long playerId)
    {
        
        int targetIndex = m_leaderboard.FindIndex(delegate(EventLeaderboardScore x) { return x.PlayerId == playerId;});
        
        // Converts the zero-based index to a rank; a player not on the board gives FindIndex's -1,
        // which becomes 0.
        return targetIndex + 1;
    }

    public int GetNumEntries()
    {
        return m_leaderboard.Count;
    }
    
    /// <summary>
    /// Resolves a display name in this order: the local player's social name (or a localized label
    /// when there is no social user), a friend's name, the stored name unless it is empty or "-",
    /// and finally a generated fake name. An index out of range gives null.
    /// </summary>
    public string GetUserName(int index)
    {
        if (index >= 0 && index < m_leaderboard.Count)
        {
            if (m_leaderboard[index].PlayerId == ServerDispatch.SafeLocalPlayerID)
            {
                SLSocialUser slUser = SLPluginSocial.Me;
                if (slUser == null)
                    return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_YOUR_SCORE);
                return slUser.name;
            }

            string friendName = ServerDispatch.FriendsDispatch.GetFriendName(m_leaderboard[index].PlayerId);
            
            if (!friendName.Equals(String.Empty))
            {
                return friendName;
            }
            else
            {
                if (!string.IsNullOrEmpty(m_leaderboard[index].Name) && m_leaderboard[index].Name != "-") 
                {
                    return m_leaderboard[index].Name;
                }
                else
                {
                    return ServerDispatch.FriendsDispatch.GetFakeNameFor(m_leaderboard[index].PlayerId);
                }
            }
        }
        
        return null;
    }

    public Texture2D GetUserImage(int index)
    {
        if (index >= 0 && index < m_leaderboard.Count)
        {
            Texture2D playerProfile = ServerDispatch.FriendsDispatch.GetActiveFriendsPicture(m_leaderboard[index].PlayerId);
            
            // Uses Unity's object truth test, so a null texture gives null.
            if (playerProfile)
            {
                return playerProfile;
            }
        }
        
        return null;
    }

    public int GetPromotionRank()
    {
        return m_promotionRank;
    }
    
    public long GetUserScore(int index)
    {
        if (index >= 0 && index < m_leaderboard.Count)
        {
            return m_leaderboard[index].Score;
        }
        
        // -1 means the index is out of range; GetPlayerId uses the same value.
        return -1L;
    }

    public long GetPlayerId(int index)
    {
        if (index >= 0 && index < m_leaderboard.Count)
        {
            return m_leaderboard[index].PlayerId;
        }
        
        return -1L;
    }

    public bool IsUserVip(int index)
    {
        string username = GetUserName(index);
        
        // The flag comes only from the sign of the resolved display name's hash code, so within a
        // run the same name always gives the same answer.
        if (username.GetHashCode() < 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Static so that a null board can still be saved: it then writes a size of 0. Entries are
    /// keyed by their sorted index, and the promotion rank is written only when entries exist.
    /// </summary>
    public static void OnPropertyStoreSave(EventLeaderboard newLeaderboard, HLPropertyList propertyList, string eventName)
    {
        if(newLeaderboard != null && newLeaderboard.m_leaderboard != null)
        {
            propertyList.AddProperty<int>(eventName + SaveProperty_EventLeaderboardSize,       newLeaderboard.m_leaderboard.Count);
            for (int i=0; i<newLeaderboard.m_leaderboard.Count; i++)
            {
                EventLeaderboardScore score = newLeaderboard.m_leaderboard[i];
                propertyList.AddProperty<long>(eventName + SaveProperty_EventLeaderboardPlayerId + i.ToString(),    score.PlayerId);
                propertyList.AddProperty<string>(eventName + SaveProperty_EventLeaderboardPlayerName + i.ToString(),    score.Name);
                propertyList.AddProperty<long>(eventName + SaveProperty_EventLeaderboardPlayerScore + i.ToString(),  score.Score);
            }
            
            propertyList.AddProperty<int>(eventName + SaveProperty_EventLeaderboardRankUp,       newLeaderboard.m_promotionRank);
        }
        else
        {
            propertyList.AddProperty<int>(eventName + SaveProperty_EventLeaderboardSize,       0);
        }
    }

    public static EventLeaderboard OnPropertyStoreLoad(HLPropertyList propertyList, string eventName)
    {
        EventLeaderboard newLeaderboard = null;

        // Returns null when the size key is missing or is 0, so an empty board comes back as null
        // and not as an empty list.
        if (propertyList.PropertyValid(eventName + SaveProperty_EventLeaderboardSize))
        {
            int numEntries = 0;
            numEntries = propertyList.AsInt(eventName + SaveProperty_EventLeaderboardSize);

            if (numEntries > 0)
            {
                newLeaderboard = new EventLeaderboard();

                for (int i=0; i<numEntries; i++)
                {
                    // Fields missing for an index default to player id 0, score 0 and no name.
                    long playerId = 0;
                    long score = 0;
                    string playerName = null;

                    if(propertyList.PropertyValid(eventName + SaveProperty_EventLeaderboardPlayerId + i.ToString()))
                        playerId       = propertyList.AsLong(eventName + SaveProperty_EventLeaderboardPlayerId + i.ToString());
                    if (propertyList.PropertyValid(eventName + SaveProperty_EventLeaderboardPlayerName + i.ToString()))
                        playerName      = propertyList.AsString(eventName + SaveProperty_EventLeaderboardPlayerName + i.ToString());
                    if (propertyList.PropertyValid(eventName + SaveProperty_EventLeaderboardPlayerScore + i.ToString()))
                        score      = propertyList.AsLong(eventName + SaveProperty_EventLeaderboardPlayerScore + i.ToString());
    
                    // Rebuilding through UpdateScore merges any repeated ids and re-sorts, so the
                    // loaded order does not depend on the saved order.
                    newLeaderboard.UpdateScore(playerId, score, playerName);
                }
            }
        }

        // The promotion rank is restored only when a board was created; otherwise the caller gets
        // null and no rank at all.
        if (newLeaderboard != null && propertyList.PropertyValid(eventName + SaveProperty_EventLeaderboardRankUp))
        {
            newLeaderboard.m_promotionRank = propertyList.AsInt(eventName + SaveProperty_EventLeaderboardRankUp);
        }

        return newLeaderboard;
    }

    /// <summary>
    /// Comparison for List.Sort: higher scores come first. Equal scores are ordered by name when
    /// both names are non-empty; otherwise they compare as equal, and their relative order is not
    /// fixed.
    /// </summary>
    private int SortLeaderboard(EventLeaderboardScore scoreA, EventLeaderboardScore scoreB)
    {   
        // put highest scores first
        if (scoreA.Score < scoreB.Score)
        {
            return 1;
        }
        else if (scoreB.Score < scoreA.Score)
        {
            return -1;
        }
        else
        {
            // Sort by name if both scores are the same
            if (!string.IsNullOrEmpty(scoreA.Name) && !string.IsNullOrEmpty(scoreB.Name))
            {
                return scoreA.Name.CompareTo(scoreB.Name);
            }
        }

        return 0;
    }    
  }
} 
