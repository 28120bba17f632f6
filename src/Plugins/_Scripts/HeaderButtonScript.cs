/*
 * Plain holder of a header's background, name text and column index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeaderButtonScript : MonoBehaviour
{
    public Image background;
    public TMP_Text nameText;
    public int collum;
}
