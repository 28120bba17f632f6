/// <summary>
/// Click receivers take one or two int values, plus an optional click id defaulting to 0.
/// </summary>
public interface IClick
{
    void Click(int _info, int clickId = 0);
    void Click(int _inf1, int _inf2, int clickId = 0);
}
