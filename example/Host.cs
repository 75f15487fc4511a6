// The example host: builds scene 0 as the Unity scene would, runs its frames and plays mouse commands from standard input.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Game;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Categories in layout order: index i puts the choice button at x = i * 100 - 200 and the
    /// spawn point at x = i * 10 - 20, so Ponies gets -200 and -20. The prefix names the
    /// controller's fields, as pony gives ponyColor, ponyCards and ponyCardSpawn.
    /// </summary>
    private static readonly (CardType type, string prefix, Color color)[] Categories =
    {
        (CardType.Ponies, "pony", new(1, 0.6f, 0.8f)),
        (CardType.Canon, "canon", new(0.6f, 0.4f, 0.9f)),
        (CardType.Fandom, "fandom", new(0.3f, 0.6f, 1)),
        (CardType.Kino, "kino", new(1, 0.6f, 0.2f)),
        (CardType.Music, "music", new(0.3f, 0.8f, 0.4f))
    };

    /// <summary>
    /// The first argument is the deck file's path; the first screen printed is a bare half second
    /// of frames, then each input line is echoed after "&gt; " with the screen it leaves, until end
    /// of input.
    /// </summary>
    public static void Main(string[] args)
    {
        PlayerPrefs.path = "playerprefs.txt";
        Load(File.ReadAllLines(args[0]));
        Console.WriteLine(Do("wait 0"));
        for (string command; (command = Console.ReadLine()) != null;)
            Console.WriteLine($"> {command}\n{Do(command)}");
    }

    // Each deck line: Type;day;Month;year;card text;answer text
    public static void Load(string[] deck)
    {
        // Blank lines are dropped; any other line needs six ';'-separated parts or indexing
        // throws, and Enum.Parse throws on a name outside the enum, so card texts can't hold a
        // semicolon.
        var cards = deck.Where(line => line.Trim() != "").Select(line => line.Split(';')).Select(part => new Card
        {
            type = Enum.Parse<CardType>(part[0]),
            time = new SerializedDateTime { day = int.Parse(part[1]), month = Enum.Parse<Month>(part[2]), year = int.Parse(part[3]) },
            cardText = part[4],
            cardAnswerText = part[5]
        }).ToArray();
        // The builder closes over the parsed cards, so every LoadScene(0) rebuilds the scene from
        // the same deck.
        Engine.Scenes[0] = () => Build(cards);
        Input.mousePosition = ToScreen(Vector3.zero);
        // This builds the hierarchy, but no Awake, Start or Update runs until Do advances frames.
        SceneManager.LoadScene(0);
    }

    private static void Build(Card[] deck)
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        var canvas = new GameObject("Canvas").transform;
        // At y 150 the timeline is pixel row 330, and its box covers the full screen width and
        // rows 275 to 385.
        var timeline = Child("Timeline", canvas, 0, 150);
        timeline.tag = "hoverTarget";
        timeline.AddComponent<BoxCollider2D>().size = new Vector2(Screen.width, 110);
        var controller = new GameObject("GameController").AddComponent<GameController>();

        var dice = Child("Dice", canvas, 0, -120);
        var roller = dice.AddComponent<Dice>();
        var roll = dice.AddComponent<Animator>();
        // A roll fires SetRandomColor three times, then OnRollFinished, one event a frame.
        roll.clips[Animator.StringToHash("Roll")] = new[] { "SetRandomColor", "SetRandomColor", "SetRandomColor", "OnRollFinished" };
        var choice = Child("AnonsChoice", canvas, 0, -60);
        Set(roller, ("animator", roll), ("button", dice.AddComponent<Button>()), ("anonsChoiceBtn", choice),
            ("colorImage", Add<Image>("Color", dice.transform)),
            ("text", Add<TMP_Text>("Label", dice.transform)));
        dice.GetComponent<Button>().onClick.AddListener(roller.RollDice);

        var reaction = Child("LiveReaction", canvas, -250, -120);
        var live = reaction.AddComponent<LiveReaction>();
        Set(live, ("image", reaction.AddComponent<Image>()));
        // Each Reaction value gets a sprite named after it in the field of its lowercased name, as
        // Sunbeam in sunbeam.
        foreach (Reaction face in Enum.GetValues(typeof(Reaction)))
            Set(live, (face.ToString().ToLower(), new Sprite { name = face.ToString() }));

        var lose = Child("LoseScreen", canvas);
        Add<Button>("PlayAgain", lose.transform, 0, -40).onClick.AddListener(controller.OnPlayAgainClicked);

        var card = new GameObject("Card");
        // Off the roots, the template and its children neither run in RunFrame nor appear in
        // Print.
        Engine.Roots.Remove(card);
        var flip = card.AddComponent<Animator>();
        flip.clips[Animator.StringToHash("Flip")] = new[] { "FinishFlip" };
        card.AddComponent<EventTrigger>();
        Set(card.AddComponent<CardBehavior>(), ("animator", flip), ("colorImage", card.AddComponent<Image>()),
            ("cardDescriptionFront", Add<TMP_Text>("Front", card.transform)),
            ("cardDescriptionBack", Add<TMP_Text>("Back", card.transform)),
            ("cardDescriptionAnswer", Add<TMP_Text>("Answer", card.transform)),
            ("date", Add<TMP_Text>("Date", card.transform)));

        for (var i = 0; i < Categories.Length; i++)
        {
            var (type, prefix, color) = Categories[i];
            var pick = Child(type.ToString(), choice.transform, i * 100 - 200, 0);
            // The deconstructed type is a fresh variable each pass, so each button picks its own
            // category.
            pick.AddComponent<Button>().onClick.AddListener(() => roller.PickCard((int)type));
            Set(roller, (type.ToString().ToLower() + "ChoiceBtn", pick));
            Set(controller, (prefix + "Color", color), (prefix + "Cards", deck.Where(c => c.type == type).ToList()),
                (prefix + "CardSpawn", Child(type + "Spawn", canvas, i * 10 - 20, 0).transform));
        }

        Set(controller, ("dice", roller), ("liveReaction", live), ("canvasRoot", canvas), ("cardPrefab", card), ("loseScreen", lose),
            ("scoreText", Add<TMP_Text>("Score", lose.transform, 0, 30)),
            ("highScoreText", Add<TMP_Text>("HighScore", lose.transform)),
            ("cardRoot", Child("Cards", canvas).transform), ("pointerTransform", Child("Pointer", canvas).transform));
        // They start hidden after wiring; Engine.Components skips inactive objects, so their
        // scripts wake only once shown.
        dice.SetActive(false);
        choice.SetActive(false);
        lose.SetActive(false);
    }

    private static T Add<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component, new() =>
        Child(name, parent, x, y).AddComponent<T>();

    private static GameObject Child(string name, Transform parent, float x = 0, float y = 0)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent);
        // The local position is set after parenting because SetParent keeps the world position and
        // would turn an earlier local offset into a world one.
        child.transform.localPosition = new Vector3(x, y, 0);
        return child;
    }

    // As Unity's loader sets a script's serialized fields.
    private static void Set(object target, params (string field, object value)[] fields)
    {
        // Names must match exactly, case included; an unknown name makes GetField return null and
        // throws, and a value of the wrong type makes SetValue throw.
        foreach (var (field, value) in fields)
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    // Plays one command, then half a second of frames at 60 a second, and returns the screen.
    public static string Do(string command)
    {
        // An empty line gives no words, so no case matches and only the half second runs.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var note = "";
        var seconds = 0.5f;
        switch (words.FirstOrDefault())
        {
            case "roll":
            case "pick":
            case "again":
                // pick names its button in the second word, as in pick Kino.
                var name = words[0] == "roll" ? "Dice" : words[0] == "again" ? "PlayAgain" : words[1];
                // Only an enabled button on an active object counts, the first one found.
                var button = Engine.Active().OfType<Button>().FirstOrDefault(b => b.name == name && b.enabled);
                button?.onClick.Invoke();
                note = button ? "" : name + " isn't there.\n";
                break;
            case "grab":
                var card = Engine.Active().OfType<EventTrigger>().FirstOrDefault();
                // The mouse jumps to the card's screen position before pointer-down, so the drag
                // starts on the card.
                Input.mousePosition = card ? ToScreen(card.transform.position) : Input.mousePosition;
                card?.OnPointerDown(new PointerEventData { hovered = { card.gameObject } });
                note = card ? "" : "There is no card to grab.\n";
                break;
            case "move":
                Input.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0);
                break;
            case "release":
                // RunFrame clears this after its first frame, so the release is seen in exactly
                // one frame.
                Engine.MouseReleased = true;
                break;
            case "wait":
                // wait 1 runs 1.5 seconds, 90 frames.
                seconds += float.Parse(words[1]);
                break;
        }
        for (var frame = 0; frame < seconds * 60; frame++)
            Engine.RunFrame(1f / 60);
        var screen = new StringBuilder(note);
        foreach (var root in Engine.Roots)
            Print(root, 0, screen);
        return screen.ToString();
    }

    /// <summary>
    /// World (0, 150), the timeline, becomes pixel (320, 330).
    /// </summary>
    private static Vector3 ToScreen(Vector3 world) => world + new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

    /// <summary>
    /// Each line indents two spaces a level and gives the name, the rounded pixel position, quoted
    /// text and an image's sprite name and colour to two decimals; an inactive object hides its
    /// whole subtree.
    /// </summary>
    private static void Print(GameObject gameObject, int depth, StringBuilder screen)
    {
        if (!gameObject.activeInHierarchy)
            return;
        var at = ToScreen(gameObject.transform.position);
        screen.Append(' ', depth * 2).Append($"{gameObject.name} ({at.x:0}, {at.y:0})");
        var text = gameObject.GetComponent<TMP_Text>();
        var image = gameObject.GetComponent<Image>();
        if (text)
            screen.Append($" \"{text.text}\"");
        if (image)
            screen.Append($"{(image.sprite ? " " + image.sprite.name : "")} rgb({image.color.r:0.##}, {image.color.g:0.##}, {image.color.b:0.##})");
        screen.AppendLine();
        for (var i = 0; i < gameObject.transform.childCount; i++)
            Print(gameObject.transform.GetChild(i).gameObject, depth + 1, screen);
    }
}
