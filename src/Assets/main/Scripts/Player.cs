/// <summary>
/// Holds one player's name, unbounded score and joker array. SetJoker stores a copy of the given
/// array, but GetJoker returns the stored array itself, so callers can change it. joker stays null
/// until SetJoker is called.
/// </summary>
public class Player
{
    private string playerName;
    private int playerPunkte;

    private int[] joker;
    public Player(string _playerName, int _startPunkte = 0)
    {
        playerName = _playerName;
        playerPunkte = _startPunkte;
    }

    public string GetName()
    {
        return playerName;
    }

    public int GetPunkte()
    {
        return playerPunkte;
    }
    public void SetPunkte(int _punkte)
    {
        playerPunkte = _punkte;
    }
    public void AddPunkte(int _punkte)
    {
        playerPunkte += _punkte;
    }
    public void RemovePunkte(int _punkte)
    {
        playerPunkte -= _punkte;
    }

    public void SetJoker(int[] _joker)
    {
        joker = (int[])_joker.Clone();
    }
    public int[] GetJoker()
    {
        return joker;
    }
}
