/*
 * List entry for one duel. In play, ChooseDuel sends its index and shown name to the DuelHandler.
 * In the editor, its buttons ask CreateScript to open, add or delete duels.
 */
using TMPro;
using UnityEngine;

public class DuelItemScript : MonoBehaviour
{
    [SerializeField] private TMP_Text duelName;

    DuelHandler duelHandler;
    int duellIndex;
    /// <summary>
    /// _duelHandler defaults to null for editor entries, so ChooseDuel cannot be used on them.
    /// </summary>
    public void StartUp(int _idx, string _name, DuelHandler _duelHandler = null)
    {
        duelName.text = _name;
        duellIndex = _idx;
        duelHandler = _duelHandler;
    }

    //ingame button
    public void ChooseDuel()
    {
        duelHandler.SelectDuel(duellIndex, duelName.text);
    }

    //Create buttons
    public void SetIndex(int _index)
    {
        duellIndex = _index;
    }
    public void SetName(string _name)
    {
        duelName.text = _name;
    }
    public void OpenDuel()
    {
        // Loads by index from BoardSaver's shared path; a missing file passes null to OpenDuel.
        CreateScript.Instance.OpenDuel(BoardSaver.LoadDuelFromIndex(duellIndex));
    }

    public void AddDuel()
    {
        CreateScript.Instance.AddDuel();
    }
    public void DeleteDuel()
    {
        CreateScript.Instance.DeleteDuel(duellIndex);
    }
}
