/*
 * Serializable shapes of a ranking answer: the top scores, the player's own score with its place,
 * the number of scores and the time left in the season.
 */
using System;

[Serializable]
public class RankingData
{
    [Serializable]
    public class UserScore
    {
        public RankItemData score;
        public int ranking;
    }

    // Milliseconds until the season ends
    public long seasonEndsAt;
    public RankItemData[] highScores;
    public UserScore userScore;
    public int countScores;
}

[Serializable]
public class RankItemData
{
    [Serializable]
    public class User
    {
        public string id;
        public string name;
        public string imageUrl;
    }

    public string id;
    public int score;
    public float hits;
    public User user;
}
