using System;//hiermit kann man klassen serialisieren

/// <summary>
/// Quasi eine Freie Frage, welche aber mit LLH beantwortet werden muss
/// </summary>
[Serializable]
public class Duel
{
    /// <summary>
    /// Picks the file D-&lt;index&gt;.BLD in the Duels folder.
    /// </summary>
    public int index;

    //crossword stuff
    public int collum;
    public int row;

    public string question;

    public string[] phrases;
}
