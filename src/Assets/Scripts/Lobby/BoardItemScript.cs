/*
 * One row of a board list. StartUp stores the click receiver, the board name and the index and
 * shows the name; Click reports only the index through IClick.Click, and IsChoosen shows or hides
 * the marker.
 */
using TMPro;
using UnityEngine;

public class BoardItemScript : MonoBehaviour {
    [SerializeField] private TMP_Text boardNameText;
    [SerializeField] private GameObject choosenMarker;
    private IClick click;
    private string boardName;
    private int index;

    public void StartUp(IClick _click, string _boardName, int _index) {
        click = _click;
        boardName = _boardName;
        index = _index;
        boardNameText.text = _boardName;
    }

    public void IsChoosen(bool _choosen) {
        choosenMarker.SetActive(_choosen);
    }

    public string GetBoardName() {
        return boardName;
    }

    public void Click() {
        click.Click(index);
    }
}
