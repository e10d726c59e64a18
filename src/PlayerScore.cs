/// <summary>
/// Plain container of one player's match score, kills, deaths, status and swarm group; every field
/// defaults to 0 except SwarmGroupID, which defaults to -1.
/// </summary>
public class PlayerScore
{
    public int Score;
    public int Kills;
    public int Deaths;
    public int Status;
    public int SwarmGroupID;

    public PlayerScore(int score = 0, int kills = 0, int deaths = 0, int status = 0, int swarmGroupID = -1)
    {
        this.Score              = score;
        this.Kills              = kills;
        this.Deaths             = deaths;
        this.Status             = status;
        this.SwarmGroupID       = swarmGroupID;
    }
}
