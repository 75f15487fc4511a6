/*
 * Drives the category die. RollDice starts the roll animation and locks the button, SetRandomColor
 * picks and shows a category, and OnRollFinished either reports the result through OnDiceRolled
 * and hides the die or, for the choice face, shows one button per category that still has cards.
 * PickCard then reports the picked category. GameController listens to both events and reactivates
 * the die, which reruns OnEnable to reset its face.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Dice : MonoBehaviour
{
    /// <summary>
    /// Empty delegates let the events be raised without a null check.
    /// </summary>
    public event Action<CardType> OnDiceRolled = delegate { };
    public event Action OnDiceClicked = delegate { };
    
    private static readonly int Roll = Animator.StringToHash("Roll");
    
    [Header("Anons Choice")]
    [SerializeField] private GameObject anonsChoiceBtn;
    [SerializeField] private GameObject kinoChoiceBtn;
    [SerializeField] private GameObject musicChoiceBtn;
    [SerializeField] private GameObject poniesChoiceBtn;
    [SerializeField] private GameObject canonChoiceBtn;
    [SerializeField] private GameObject fandomChoiceBtn;
    
    [Header("Dice")]
    [SerializeField] private Animator animator;
    [SerializeField] private Button button;
    [SerializeField] private Image colorImage;
    [SerializeField] private TMP_Text text;
    
    /// <summary>
    /// Last face shown; it is fed back as the exclusion so consecutive picks differ, and
    /// OnRollFinished reads it as the result.
    /// </summary>
    private CardType _lastCardType;
    
    //init
    private void OnEnable()
    {
        colorImage.gameObject.SetActive(false);
        text.text = "Roll<br>dice";
        text.color = Color.gray1;
        button.enabled = true;
    }
    
    public void RollDice()
    {
        colorImage.gameObject.SetActive(true);
        text.color = Color.white;
        animator.SetTrigger(Roll);
        button.enabled = false;
        OnDiceClicked();
    }

    public void SetRandomColor()
    {
        // Excludes the previous face and allows the choice face; with no categories left this
        // yields None, no case below matches, and the text keeps its last value.
        _lastCardType = GameController.GetRandomCardType(_lastCardType, true);
        colorImage.color = GameController.GetColorByType(_lastCardType);

        switch (_lastCardType)
        {
            case CardType.Ponies:
                text.text = "Ponies";
                break;
            case CardType.Fandom:
                text.text = "Fandom";
                break;
            case CardType.Canon:
                text.text = "Canon";
                break;
            case CardType.Kino:
                text.text = "Kino";
                break;
            case CardType.Music:
                text.text = "Music";
                break;
            case CardType.Random:
                text.text = "Anons<br>Choice";
                break;
        }
    }
    
    
    public void OnRollFinished()
    {
        // The choice face reports nothing here; the die stays up until PickCard runs.
        if(_lastCardType == CardType.Random)
        {
            anonsChoiceBtn.SetActive(true);
            canonChoiceBtn.SetActive(GameController.HasCanonCards);
            poniesChoiceBtn.SetActive(GameController.HasPonyCards);
            fandomChoiceBtn.SetActive(GameController.HasFandomCards);
            kinoChoiceBtn.SetActive(GameController.HasKinoCards);
            musicChoiceBtn.SetActive(GameController.HasMusicCards);
            return;
        }
        
        OnDiceRolled(_lastCardType);
        gameObject.SetActive(false);
    }

    public void PickCard(int cardType)
    {
        // The int is cast straight to CardType, so by the enum order 1 means Ponies and 5 means
        // Music.
        OnDiceRolled((CardType)cardType);
        gameObject.SetActive(false);
        anonsChoiceBtn.SetActive(false);
    }
}
