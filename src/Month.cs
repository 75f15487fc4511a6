/// <summary>
/// The twelve calendar months in order, used as a card date's month.
/// </summary>
public enum Month
{
    January,
    February,
    March,
    April,
    May,
    June,
    July,
    August,
    September,
    October,
    November,
    December
}
