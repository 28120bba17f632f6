/*
 * Six question kinds, numbered by declaration order from Buzzer as 0.
 */
using UnityEngine;
using UnityEngine.UI;

public enum QuestionType
{
    Buzzer,
    Guess,
    Lineup,
    Map,
    TrustBuzzer,
    Teamoji,
}
