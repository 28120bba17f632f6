/*
 * A board cell showing a point value on a colored background. StartUp takes row before collum, but
 * Click passes collum, row and a fixed 0 to IClick.Click.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BoardButtonScript : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private TMP_Text wertText;

    private IClick click;
    private int row;
    private int collum;

    public void StartUp(IClick _click, int _wert, Color _color, int _row, int _collum)
    {
        click = _click;
        row = _row;
        collum = _collum;
        wertText.text = _wert.ToString();
        background.color = _color;
    }

    public void SetColor(Color _color)
    {
        background.color = _color;
    }

    public void Click()
    {
        click.Click(collum, row, 0);
    }
}
