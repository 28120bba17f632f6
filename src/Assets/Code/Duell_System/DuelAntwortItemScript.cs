/*
 * UI row for one duel answer, used in two ways. In play it shows the answer text, and its reveal
 * button passes the row's index to the DuelHandler. In the board editor it holds an editable
 * input, and its buttons pass the index on to CreateScript.Instance.
 */
using TMPro;
using UnityEngine;

public class DuelAntwortItemScript : MonoBehaviour
{
    [SerializeField] private TMP_Text antwortText;
    [SerializeField] private TMP_InputField antwortInput;
    [SerializeField] private GameObject revealBtn;
    [SerializeField] private GameObject einfuegenButton;

    private int antwortIndex;
    private DuelHandler duelHandler;

    public void StartUp(int _idx, string _antwort, DuelHandler _duelHandler)
    {
        antwortIndex = _idx;
        duelHandler = _duelHandler;
        antwortText.text = _antwort;
    }
    /// <summary>
    /// This editor overload leaves duelHandler unset, so Reveal only works on rows built with the
    /// other overload.
    /// </summary>
    public void StartUp(int _idx, string _antwort)
    {
        antwortIndex = _idx;
        antwortInput.text = _antwort;
    }

    public void Reveal()
    {
        revealBtn.SetActive(false);
        duelHandler.RevealAnswer(antwortIndex);
    }

    /// <summary>
    /// Every button passes on this stored index, so it has to be updated whenever the row's
    /// position changes.
    /// </summary>
    public void SetIndex(int _index)
    {
        antwortIndex = _index;
    }

    public void ShowEinfuegen(bool _show)
    {
        einfuegenButton.SetActive(_show);
    }

    public string GetAntwortInput()
    {
        return antwortInput.text;
    }

    #region Create Board Buttons
    public void AddAntwort()
    {
        CreateScript.Instance.AddDuelAnswer();
    }
    public void DeleteAntwort()
    {
        CreateScript.Instance.DeleteDuelAnswer(antwortIndex);
    }
    public void SwitchAntwort()
    {
        CreateScript.Instance.SwitchDuelAnswer(antwortIndex);
    }
    public void AntwortEinfuegen()
    {
        CreateScript.Instance.EinfuegenDuelAnswer(antwortIndex);
    }
    #endregion
}
