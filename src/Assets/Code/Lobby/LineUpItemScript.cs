/*
 * Editor row for one lineup entry; each button calls CreateScript.Instance, passing lineupIndex,
 * which must match the row's place in the lineup.
 */
using TMPro;
using UnityEngine;

public class LineUpItemScript : MonoBehaviour
{
    public TMP_InputField lineUpInput;
    public int lineupIndex;
    public GameObject einfuegenButton;

    public void AddLineUp()
    {
        CreateScript.Instance.AddLineUp();
    }
    public void DeleteLineUP()
    {
        CreateScript.Instance.DeleteLineUp(lineupIndex);
    }
    public void SwitchLineUP()
    {
        CreateScript.Instance.SwitchLineUp(lineupIndex);
    }
    public void LineUpEinfuegen()
    {
        CreateScript.Instance.EinfuegenLineUp(lineupIndex);
    }
}
