/*
 * Card data asset holding a category, question and answer texts and a day-month-year triple;
 * GameController orders placed cards by the DateTime that Date builds from that triple, and
 * CardBehavior shows it through ToString.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Card", menuName = "Scriptable Objects/Card")]
public class Card : ScriptableObject
{
    public CardType type;
    [TextArea(3, 5)] public string cardText;
    [TextArea(3, 5)] public string cardAnswerText;
    public SerializedDateTime time;
}

[Serializable]
public class SerializedDateTime
{
    public int day;
    public Month month;
    public int year = 2010;
    /// <summary>
    /// Rebuilt by parsing on every read, so an impossible day for the month throws on each access.
    /// </summary>
    public DateTime Date => DateTime.Parse($"{day}.{month}.{year}", System.Globalization.CultureInfo.InvariantCulture);

    public override string ToString()
    {
        return Date.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.MonthDayPattern) + ", "
               + Date.Year.ToString();
    }
}
