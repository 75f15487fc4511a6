/*
 * Exercise the game end to end through Host: each test loads a deck, runs frames with Host.Do and
 * reads the active hierarchy by object name. Helpers read the Cards row as placed cards and texts,
 * list the Anons' Choice buttons and drop a grabbed card at a chosen gap. The dice are random, so
 * RollUntil restarts games until a roll goes the wanted way. Each test keeps high scores in its
 * own temporary prefs file, and tests run one at a time because Engine, Input and PlayerPrefs are
 * static.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Game;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests : IDisposable
{
    /// <summary>
    /// Pony is dated 2000; Canon and Fandom share a 2010 date, so either may sit next to the other.
    /// </summary>
    private const string Pony = "Ponies;1;January;2000;P;p", Canon = "Canon;1;January;2010;C;c", Fandom = "Fandom;1;January;2010;F;f";

    public GameTests()
    {
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
    }

    public void Dispose() => File.Delete(PlayerPrefs.path);

    private static void Start(params string[] deck)
    {
        Host.Load(deck);
        Host.Do("wait 0");
    }

    /// <summary>
    /// Only active objects are searched, so a hidden screen gives null, which tests use to assert
    /// it is hidden.
    /// </summary>
    private static GameObject Find(string name) => Engine.Active().Select(c => c.gameObject).FirstOrDefault(o => o.name == name);
    private static string Text(string name) => Find(name).GetComponent<TMP_Text>().text;
    private static string Reaction() => Find("LiveReaction")?.GetComponent<Image>().sprite.name;
    /// <summary>
    /// Single throws unless exactly one active object carries an EventTrigger.
    /// </summary>
    private static CardBehavior Dealt() => Engine.Active().OfType<EventTrigger>().Single().GetComponent<CardBehavior>();

    private static List<CardBehavior> Timeline()
    {
        var row = Find("Cards").transform;
        return Enumerable.Range(0, row.childCount).Select(i => row.GetChild(i).GetComponent<CardBehavior>()).ToList();
    }

    private static string Row() => string.Concat(Timeline().Select(c => c.Card.cardText));

    private static List<string> Choices() =>
        Engine.Active().OfType<Button>().Where(b => b.transform.parent == Find("AnonsChoice")?.transform).Select(b => b.name).ToList();

    /// <summary>
    /// If the roll offered Anons' Choice, picks the first category offered.
    /// </summary>
    private static void Deal()
    {
        Host.Do("roll");
        if (Choices().Any())
            Host.Do("pick " + Choices()[0]);
    }

    // Starts games until a roll lands on Anons' Choice or not, as asked; returns the dice's label.
    private static string RollUntil(bool choice, params string[] deck)
    {
        for (var tries = 0; ; tries++)
        {
            Start(deck);
            var label = Find("Label").GetComponent<TMP_Text>();
            Host.Do("roll");
            // Gives up on the 101st start and returns that label anyway, leaving the caller's
            // asserts to decide.
            if (Choices().Any() == choice || tries == 100)
                return label.text;
        }
    }

    // Drops the dealt card between the placed cards slot - 1 and slot.
    private static void PlaceAt(int slot)
    {
        Host.Do("grab");
        // With n placed cards 110 apart and centred, card k sits at pixel x 320 - 55n + 55 + 110k,
        // so this x is 55 right of card slot - 1: with one card, slot 1 gives 375, right of the
        // card at 320. Row 330 is the timeline's middle.
        Host.Do($"move {320 - 55 * Timeline().Count + 110 * slot} 330");
        Host.Do("release");
    }

    [Fact]
    public void DatesOrderByDayMonthAndYear()
    {
        // The order is checked under the Indonesian culture, not only the default one.
        CultureInfo.CurrentCulture = new CultureInfo("id-ID");
        DateTime Date(int day, Month month, int year) => new SerializedDateTime { day = day, month = month, year = year }.Date;
        Assert.True(Date(2, Month.March, 2011) < Date(3, Month.March, 2011));
        Assert.True(Date(2, Month.March, 2011) < Date(1, Month.April, 2011));
        Assert.True(Date(2, Month.March, 2011) < Date(1, Month.January, 2012));
    }

    [Fact]
    public void StartDealsAndFlipsAPonyCardThenShowsTheDice()
    {
        Start(Pony, Canon);

        Assert.Equal("P", Row());
        Assert.True(Timeline()[0].IsFlipped);
        Assert.Equal("Roll<br>dice", Text("Label"));
        Assert.Null(Reaction());
    }

    [Fact]
    public void RollDealsACardOfTheRolledCategoryAtTheCentre()
    {
        var label = RollUntil(false, Pony, Canon, Fandom);

        Assert.Null(Find("Dice"));
        Assert.Equal(label, Dealt().Card.type.ToString());
        Assert.Equal(Vector3.zero, Dealt().transform.position);
    }

    [Fact]
    public void AnonsChoiceOffersOnlyCategoriesWithCards()
    {
        // The placed pony leaves no Ponies card, and Fandom and Music have none, so only Canon and
        // Kino are offered.
        Assert.Equal("Anons<br>Choice", RollUntil(true, Pony, Canon, "Kino;1;January;2010;K;k"));
        Assert.Equal(new[] { "Canon", "Kino" }, Choices());
        Host.Do("pick Kino");
        Assert.Equal(CardType.Kino, Dealt().Card.type);
        Assert.Null(Find("AnonsChoice"));
        Assert.Null(Find("Dice"));
    }

    [Fact]
    public void RandomCategoryNeverRepeatsTheLastAndSkipsEmptyDecks()
    {
        Start(Pony, Canon, Fandom);

        // With Canon as the last type, 100 draws give only Fandom and Random, each at least once;
        // the no-argument form never gives Random.
        var rolls = Enumerable.Range(0, 100).Select(_ => GameController.GetRandomCardType(CardType.Canon, true));
        Assert.Equal(new[] { CardType.Fandom, CardType.Random }, rolls.Distinct().OrderBy(t => t));
        Assert.DoesNotContain(CardType.Random, Enumerable.Range(0, 100).Select(_ => GameController.GetRandomCardType()));
    }

    [Fact]
    public void DraggedCardSlotsIntoTheTimelineAndGoesBackToTheCentreWhenDroppedOff()
    {
        Start(Pony, Canon);
        Deal();
        var card = Dealt();

        Host.Do("grab");
        Assert.Equal("Pointer", card.transform.parent.name);
        Assert.Equal("Su", Reaction());
        // x 100 lies left of the pony at 320, so the card joins the row before it, raised 25 above
        // the placed card.
        Host.Do("move 100 330");
        Assert.Equal("CP", Row());
        Assert.Equal(Timeline()[1].transform.position.y + 25, card.transform.position.y);
        // Row 200 is below the timeline's rows 275 to 385, so the card leaves the row.
        Host.Do("move 320 200");
        Assert.Equal("Pointer", card.transform.parent.name);
        Host.Do("release");

        Assert.Equal(Vector3.zero, card.transform.position);
        Assert.Equal("P", Row());
        Assert.Null(Reaction());
    }

    [Fact]
    public void RightPlacementFlipsShowsSunbeamForASecondAndAHalfAndBringsTheDiceBack()
    {
        Start(Pony, Canon);
        Deal();
        // Slot 1 puts the 2010 Canon after the 2000 Pony.
        PlaceAt(1);

        Assert.Equal("PC", Row());
        Assert.True(Timeline()[1].IsFlipped);
        Assert.Equal("Sunbeam", Reaction());
        Assert.NotNull(Find("Dice"));
        Host.Do("wait 1");
        Assert.Null(Reaction());
        Host.Do("roll");
        Assert.Equal("Score: 1", Text("Score"));
    }

    [Fact]
    public void WrongPlacementEndsTheGameWithScoreAndHighScore()
    {
        Start(Pony, Canon, Fandom);
        Deal();
        PlaceAt(1);
        Deal();
        // Slot 0 puts the second 2010 card before the 2000 Pony, out of order.
        PlaceAt(0);

        Assert.True(Timeline()[0].IsFlipped);
        Assert.Equal("HaberBeam", Reaction());
        Assert.Equal("Score: 1", Text("Score"));
        Assert.Equal("High Score: 1", Text("HighScore"));
        Assert.Null(Find("Dice"));
    }

    [Fact]
    public void DateCheckPassesBetweenTwoNeighbours()
    {
        Start(Pony, Canon, Fandom);
        Deal();
        PlaceAt(1);
        Deal();
        // Between Pony and a 2010 card, the other 2010 card's equal date still passes.
        PlaceAt(1);

        Assert.Null(Find("LoseScreen"));
        Assert.Equal(3, Timeline().Count);
    }

    [Fact]
    public void PlayAgainStartsAFullGameAndTheHighScoreStaysUntilBeaten()
    {
        PlayerPrefs.SetInt("HighScore", 5);
        Start(Pony, "Canon;1;January;1990;C;c");
        Deal();
        PlaceAt(1); // earlier than its left neighbour
        Assert.Equal("Score: 0", Text("Score"));
        Assert.Equal("High Score: 5", Text("HighScore"));
        Assert.Equal(5, PlayerPrefs.GetInt("HighScore", 0));

        Host.Do("again");
        Assert.Null(Find("LoseScreen"));
        Assert.Equal("P", Row());
        Assert.True(GameController.HasCanonCards);
        Assert.Equal("Roll<br>dice", Text("Label"));
    }

    [Fact]
    public void TimelineIsLaidOutCentredAndPansAtTheEdgeUntilTheEndCardShows()
    {
        // All Music cards share the pony's date, so any slot is right and each goes mid-row.
        Start(new[] { Pony }.Concat(Enumerable.Repeat("Music;1;January;2000;M;m", 5)).ToArray());
        for (var i = 0; i < 5; i++)
        {
            Deal();
            PlaceAt(Timeline().Count / 2);
        }
        var xs = Timeline().Select(c => c.transform.position.x).ToList();
        Assert.Equal(0, xs[0] + xs[5], 3);
        Assert.Equal(110, xs[1] - xs[0], 3);

        // x 630 is 10 pixels from the right edge; after 2.5 seconds the last card has stopped at
        // pixel 585 to 588, and a further second leaves it there.
        Host.Do("move 630 200");
        Host.Do("wait 2");
        var end = Timeline()[5].transform.position.x;
        Assert.InRange(end + 320, 585, 588);
        Host.Do("wait 1");
        Assert.Equal(end, Timeline()[5].transform.position.x);
    }

    [Fact]
    public void CardFaceShowsTextsDateAndCategoryColour()
    {
        Start("Ponies;10;October;2010;Friendship Is Magic premieres;The Hub airs it");
        var card = Timeline()[0];
        // Children 0 to 3 are Front, Back, Answer and Date, in the order Build adds them.
        var texts = Enumerable.Range(0, 4).Select(i => card.transform.GetChild(i).GetComponent<TMP_Text>().text);

        Assert.Equal(new[] { "Friendship Is Magic premieres", "Friendship Is Magic premieres", "The Hub airs it", "October 10, 2010" }, texts);
        Assert.Equal(GameController.Instance.ponyColor, card.GetComponent<Image>().color);
        Assert.Equal(Color.gray1, GameController.GetColorByType(CardType.None));
    }
}
