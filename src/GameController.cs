/*
 * Runs a timeline game: a starting card is placed and flipped, then each die result draws a random
 * unused card of that category, which the player drags into the row under cardRoot. Releasing it
 * over the row fixes its position among the placed cards and checks that its date is not earlier
 * than its left neighbour or later than its right one; a correct drop flips it and shows the die
 * again, a wrong one ends the game with a score. Update lays out the row, moves the pointer, pans
 * near screen edges and tracks the dragged card. The static Instance set in Awake is what the
 * color, Has* and random-type helpers read.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public enum CardType
{
    None,
    Ponies,
    Canon,
    Fandom,
    Kino,
    Music,
    Random
}

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static helpers below dereference it, so they need this component to have
    /// woken first.
    /// </summary>
    public static GameController Instance;

    public Color ponyColor, fandomColor, canonColor, kinoColor, musicColor;

    [SerializeField] private Card testCard;
    [SerializeField] private Dice dice;
    [SerializeField] private LiveReaction liveReaction;
    [SerializeField] private Transform canvasRoot;
    [SerializeField] private Transform cardRoot;

    [SerializeField] private GameObject cardPrefab;
    [SerializeField] private GameObject loseScreen;
    [SerializeField] private TMP_Text scoreText, highScoreText;
    [SerializeField] private float spacing = 110f;
    [SerializeField] private Transform pointerTransform;


    private Game.CardBehavior _selectedCard;
    private Camera _camera;
    private float _panRateMultiplier = 1f;
    private Game.CardBehavior _wrongGuess;

    [SerializeField] private Transform ponyCardSpawn, fandomCardSpawn, canonCardSpawn, kinoCardSpawn, musicCardSpawn;

    [SerializeField]
    private List<Card> ponyCards = new();

    [SerializeField]
    private List<Card> fandomCards = new();

    [SerializeField]
    private List<Card> canonCards = new();

    [SerializeField]
    private List<Card> kinoCards = new();

    [SerializeField]
    private List<Card> musicCards = new();

    /// <summary>
    /// Placed cards in row order, matching the sibling order under cardRoot; the dragged card is
    /// inserted only on release.
    /// </summary>
    private readonly List<Game.CardBehavior> _cards = new();
    
    public static Color GetColorByType(CardType type)
    {
        switch (type)
        {
            case CardType.Ponies:
                return Instance.ponyColor;
            case CardType.Fandom:
                return Instance.fandomColor;
            case CardType.Canon:
                return Instance.canonColor;
            case CardType.Kino:
                return Instance.kinoColor;
            case CardType.Music:
                return Instance.musicColor;
            // None and Random have no category color.
            default:
                return Color.gray1;
        }
    }

    public static bool HasPonyCards => Instance.ponyCards.Count > 0;
    public static bool HasFandomCards => Instance.fandomCards.Count > 0;
    public static bool HasCanonCards => Instance.canonCards.Count > 0;
    public static bool HasKinoCards => Instance.kinoCards.Count > 0;
    public static bool HasMusicCards => Instance.musicCards.Count > 0;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        _camera = Camera.main;
        dice.OnDiceRolled += OnDiceRolled;
        dice.OnDiceClicked += OnDiceClicked;

        // The starting card goes straight into the row and flips, so the die first appears once
        // that flip finishes; the score later subtracts it.
        var card = testCard ? SpawnCard(testCard, Vector3.zero) : SpawnRandomCard(CardType.Ponies);
        card.transform.SetParent(cardRoot); 
        _cards.Add(card);
        card.OnFinishFlip += _ => ShowDice();
        card.Flip();
        liveReaction.gameObject.SetActive(false);
    }

    private void OnCardFlipped(Game.CardBehavior card)
    {
        ShowDice();
        liveReaction?.SetLiveReaction(Reaction.Sunbeam);
    }

    private void OnCardFlipped_Incorrect(Game.CardBehavior card)
    {
        liveReaction?.SetLiveReaction(Reaction.HaberBeam);
        _wrongGuess = card;
        loseScreen.SetActive(true);

        // _cards holds the starting card and, on a wrong drop, the wrong card too; both are
        // subtracted. Example: start plus three correct plus one wrong is 5 - 2 = 3; start plus
        // four correct with no card left (null) is 5 - 1 = 4.
        int score = _cards.Count - (card ? 2 : 1);

        // The best score persists across scene reloads through PlayerPrefs.
        int highScore = PlayerPrefs.GetInt("HighScore", 0);
        if (score > highScore)
        {
            highScore = score;
            PlayerPrefs.SetInt("HighScore", score);
        }
        
        scoreText.text = "Score: " + score;
        highScoreText.text = "High Score: " + highScore;
    }

    public void OnPlayAgainClicked()
    {
        SceneManager.LoadScene(0);
    }

    private void ShowDice()
    {
        dice.gameObject.SetActive(true);
    }

    private void OnDiceClicked()
    {
        liveReaction.gameObject.SetActive(false);
    }

    private void OnDiceRolled(CardType cardType)
    {
        // The choice face is resolved inside Dice through PickCard, so nothing is drawn here.
        if (cardType == CardType.Random)
            return;
        if (cardType == CardType.None)
            OnCardFlipped_Incorrect(null); // every card is placed: the game is over

        // For None this returns null, so no card appears behind the lose screen.
        SpawnRandomCard(cardType);
    }

    private Game.CardBehavior SpawnRandomCard(CardType type)
    {
        switch (type)
        {
            case CardType.None:
                return null;

            case CardType.Ponies:
                return SpawnRandomCard(ref ponyCards, ponyCardSpawn.position);
            case CardType.Fandom:
                return SpawnRandomCard(ref fandomCards, fandomCardSpawn.position);
            case CardType.Canon:
                return SpawnRandomCard(ref canonCards, canonCardSpawn.position);
            case CardType.Kino:
                return SpawnRandomCard(ref kinoCards, kinoCardSpawn.position);
            case CardType.Music:
                return SpawnRandomCard(ref musicCards, musicCardSpawn.position);
            default:
                // Random and any other value pick a category that still has cards; if none do, the
                // recursive call gets None and returns null.
                return SpawnRandomCard(GetRandomCardType());
        }
    }

    public static CardType GetRandomCardType(CardType exclude = CardType.None, bool allowRandom = false)
    {
        // Only categories with cards left are offered, so the drawn category has a card to spawn.
        List<CardType> options = new() { };
        if (Instance.ponyCards.Count > 0)
            options.Add(CardType.Ponies);
        if (Instance.fandomCards.Count > 0)
            options.Add(CardType.Fandom);
        if (Instance.canonCards.Count > 0)
            options.Add(CardType.Canon);
        if (Instance.kinoCards.Count > 0)
            options.Add(CardType.Kino);
        if (Instance.musicCards.Count > 0)
            options.Add(CardType.Music);
        // The choice face counts only while some category remains. Example: with only Ponies left,
        // excluding Ponies leaves just Random, and excluding Random leaves just Ponies.
        if (options.Count > 0 & allowRandom)
            options.Add(CardType.Random);
        if (exclude != CardType.None)
            options.Remove(exclude);
        if (options.Count > 0)
            return options[Random.Range(0, options.Count)];

        return CardType.None;
    }

    private Game.CardBehavior SpawnRandomCard(ref List<Card> cards, Vector3 position)
    {
        if (cards is null)
            return null;
        if (cards.Count == 0)
            return null;
        var index = Random.Range(0, cards.Count);
        var cardBehavior = SpawnCard(cards[index], position);
        // Removing the drawn card from its pool means each card asset is drawn at most once until
        // the scene reloads, and the Has* checks follow the pool sizes.
        cards.RemoveAt(index);

        return cardBehavior;
    }

    private void OnCorrectGuess()
    {
        // The handler attached here decides what the end of the flip leads to; clearing
        // _selectedCard stops Update from dragging the card.
        _selectedCard.Flip();
        _selectedCard.OnFinishFlip += OnCardFlipped;
        _selectedCard = null;
    }

    private void OnIncorrectGuess()
    {
        _selectedCard.Flip();
        _selectedCard.OnFinishFlip += OnCardFlipped_Incorrect;
        _selectedCard = null;
    }

    private Game.CardBehavior SpawnCard(Card card, Vector3 position)
    {

        // Spawned under canvasRoot at the category's spawn point; CardBehavior.Update then slides
        // it toward the origin.
        Game.CardBehavior newCard = Instantiate(cardPrefab, canvasRoot).GetComponent<Game.CardBehavior>();
        newCard.transform.position = position;
        newCard.SetCard(card);

        // The prefab must carry an EventTrigger; PointerDown on the card calls SelectCard.
        EventTrigger cardSelect = newCard.GetComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry() { eventID = EventTriggerType.PointerDown };
        entry.callback.AddListener(SelectCard);
        cardSelect.triggers.Add(entry);

        return newCard;
    }

    private void Update()
    {
        // Centers the row on cardRoot: with 3 children and spacing 110, start is 110 and the x
        // offsets are -110, 0 and 110.
        float start = (spacing) * (cardRoot.childCount - 1) * 0.5f;
        for (int i = 0; i < cardRoot.childCount; i++)
        {
            Transform cardTransform = cardRoot.GetChild(i);
            float xOffset = -start + (i * spacing);
            // The dragged or wrongly placed card sits 25 units above the 150 base.
            int yOffset = 150 + ((cardTransform == _selectedCard?.transform || cardTransform == _wrongGuess?.transform) ? 25 : 0);
            cardTransform.localPosition = new Vector3(xOffset, yOffset, 0);
        }
        
        pointerTransform.position = _camera.ScreenToWorldPoint(Input.mousePosition);
        // Flattened to z 0 so the pointer and the card it carries stay on the card plane.
        pointerTransform.position = new Vector3(pointerTransform.position.x, pointerTransform.position.y, 0);
        // Within 50 pixels of either screen edge the row pans; the multiplier grows while the
        // pointer stays there and resets once it leaves.
        if(Input.mousePosition.x < 50f)
        {
            PanLeft(5);
        }
        else if(Input.mousePosition.x > Screen.width - 50)
        {
            PanRight(5);
        }
        else
        {
            _panRateMultiplier = 1f;
        }

        if(_selectedCard)
        {
            RaycastHit2D hit = Physics2D.Raycast(_camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            // Over a hoverTarget collider the card joins the row as a live preview of its slot;
            // elsewhere it follows the pointer.
            if (hit.transform && hit.transform.CompareTag("hoverTarget"))
            {
                _selectedCard.transform.SetParent(cardRoot);
                for (int i = 0; i < _cards.Count; i++)
                {
                    // Takes the first placed card the pointer is not right of; if it is right of
                    // all of them, the card goes after the last one.
                    if(!IsRightOf(pointerTransform.position, _cards[i]))
                    {
                        _selectedCard.transform.SetSiblingIndex(i);
                        break;
                    }
                    if(i == _cards.Count - 1)
                    {
                        _selectedCard.transform.SetSiblingIndex(i + 1);
                    }
                }
            }
            else
            {
                _selectedCard.transform.SetParent(pointerTransform);
                _selectedCard.transform.localPosition = Vector3.zero;
            }
            
            if (Input.GetMouseButtonUp(0))
                ReleaseCard();
        }
    }

    private void PanLeft(float rate)
    {
        if (_cards.Count == 0)
            return;
        // Stops once the world point 50 pixels in from the left edge already lies more than 2
        // units left of the first card, so the row cannot pan past its start.
        if (_camera.ScreenToWorldPoint(new Vector3(50, 0, 0)).x < _cards[0].transform.position.x - 2f)
            return;
        cardRoot.position += Vector3.right * (rate * _panRateMultiplier * Time.deltaTime);
        _panRateMultiplier += Time.deltaTime * 3f;
    }

    private void PanRight(float rate)
    {
        if (_cards.Count == 0)
            return;
        // Mirror of PanLeft, bounded by the last card and moving cardRoot left.
        if (_camera.ScreenToWorldPoint(new Vector3(Screen.width - 50, 0, 0)).x > _cards[^1].transform.position.x + 2f)
            return;
        cardRoot.position -= Vector3.right * (rate * _panRateMultiplier * Time.deltaTime);
        _panRateMultiplier += Time.deltaTime * 3f;
    }

    private void SelectCard(BaseEventData eventData)
    {
        // Takes the first hovered object that has a CardBehavior, which is the card under the
        // pointer.
        _selectedCard = (eventData as PointerEventData)?.hovered.Find(go => go.GetComponent<Game.CardBehavior>())
            .GetComponent<Game.CardBehavior>();
        if (_selectedCard == null)
            return;
        _selectedCard.transform.SetParent(pointerTransform);
        _selectedCard.transform.localPosition = Vector3.zero;
        liveReaction?.SetLiveReaction(Reaction.Su);
        liveReaction?.gameObject.SetActive(true);
    }

    private void ReleaseCard()
    {
        if (!_selectedCard)
            return;
        // Parent is cardRoot only when the last Update saw the pointer over a hoverTarget.
        if (_selectedCard.transform.parent == cardRoot)
        {
            // The preview's sibling index becomes the card's place in _cards.
            var newCardIndex = _selectedCard.transform.GetSiblingIndex();
            _cards.Insert(newCardIndex, _selectedCard);
            // Equal dates pass both checks. Example: neighbours dated 1 and 3 accept 1, 2 or 3; a
            // left neighbour dated later than the card, or a right one dated earlier, is a wrong
            // drop.
            if (newCardIndex > 0 && _cards[newCardIndex - 1].Card.time.Date > _selectedCard.Card.time.Date)
            {
                OnIncorrectGuess();
            }
            else if (newCardIndex < _cards.Count - 1 && _cards[newCardIndex + 1].Card.time.Date < _selectedCard.Card.time.Date)
            {
                OnIncorrectGuess();
            }
            else
            {
                OnCorrectGuess();
            }
        }
        else
        {
            // Dropped outside the row: the card returns to the canvas origin and can be picked
            // again because its trigger is still attached.
            _selectedCard.transform.SetParent(canvasRoot);
            _selectedCard.transform.position = Vector3.zero;
            _selectedCard = null;
            liveReaction?.gameObject.SetActive(false);
        }
    }

    private bool IsRightOf(Vector3 location, Game.CardBehavior other)
    {
        // Strictly greater, so a pointer exactly over a card's center counts as left of it.
        return location.x > other.transform.position.x;
    }
}
