using System;//hiermit kann man klassen serialisieren



/// <summary>
/// Stored with BinaryFormatter. Adding or renaming fields without OptionalField makes existing .BLQ
/// files fail to load, and the loaders then return null.
/// </summary>
[Serializable]
public class Question
{
    //board stuff
    public int categorie;
    /// <summary>
    /// Together with categorie this gives the file name Q-&lt;categorie&gt;-&lt;index&gt;.BLQ.
    /// </summary>
    public int index;
    public bool ready;
    public int wert;

    public QuestionType type;
    public bool gold;

    public int[] mediaSize;

    public string question;//besser als extra, damit dieser besonders früh angezeigt werden kann, bzw das der geladen werden kann

    public string[] lineup;
    public byte[] image;//texturen sind im grunde PNGs
    public byte[] audio;//für JPG oder ähnlches gibt es viele packages die auch soetwas können
    public string answer;

    public byte[] answerImage;
    public byte[] answerAudio;

    public int[] coords;

    public Question() { }//deafult construction --> (eine leere)
    /// <summary>
    /// The arrays are cloned, so editing the copy leaves the original alone. image, audio,
    /// answerImage and answerAudio are not copied and stay null.
    /// </summary>
    public Question(Question _clone)
    {
        categorie = _clone.categorie;
        index = _clone.index;
        ready = _clone.ready;
        wert = _clone.wert;

        type = _clone.type;
        gold = _clone.gold;

        mediaSize = (int[])_clone.mediaSize.Clone();

        question = _clone.question;
        if(_clone.lineup != null)
            lineup = (string[])_clone.lineup.Clone();
        answer = _clone.answer;

        if(_clone.coords != null)
            coords = (int[])_clone.coords.Clone();
    }
}
