/// <summary>
/// Manager callbacks: a question by two ints, a category by one, a board by name, and closing
/// settings.
/// </summary>
public interface IManager
{
    void QuestionClick(int collum, int row);
    void CategorieClick(int collum);
    void BoardClick(string name);
    void CloseSettings();
}
