/*
 * Presents one card. SetCard fills the front, back, answer and date texts and the category color,
 * Update slides a freshly spawned card toward the world origin, and Flip plays the flip animation
 * and marks the card placed. FinishFlip reports the end of the flip to whatever GameController has
 * subscribed.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Game
{
    public class CardBehavior : MonoBehaviour
    {
        public event Action<CardBehavior> OnFinishFlip = delegate { };

        private static readonly int FlipTrigger = Animator.StringToHash("Flip");
        
        [SerializeField] private Animator animator;
        [SerializeField] private TMP_Text cardDescriptionFront, cardDescriptionBack, cardDescriptionAnswer, date;
        [SerializeField] private Image colorImage;

        private Card _card;

        /// <summary>
        /// _initialized ends the slide-in; Flip also sets it so a placed card is no longer pulled
        /// to the origin.
        /// </summary>
        private bool _flipped, _initialized;

        public bool IsFlipped => _flipped;
        public Card Card => _card;

        private void Update()
        {
            if (_initialized) return;
            // Moves at 50 units per second; the exact equality succeeds because MoveTowards lands
            // on the target once it is within one step.
            transform.position = Vector3.MoveTowards(transform.position, Vector3.zero, Time.deltaTime * 50f);
            if (transform.position == Vector3.zero)
                _initialized = true;
        }

        public void SetCard(Card card)
        {
            _card = card;
            cardDescriptionBack.text = _card.cardText;
            cardDescriptionFront.text = _card.cardText;
            cardDescriptionAnswer.text = _card.cardAnswerText;
            date.text = _card.time.ToString();
            colorImage.color = GameController.GetColorByType(_card.type);
        }

        public void Flip()
        {
            _initialized = true;
            animator.SetTrigger(FlipTrigger);
            _flipped = true;
            // Removing the trigger drops the PointerDown entry GameController added, so a flipped
            // card cannot be selected again.
            Destroy(GetComponent<EventTrigger>());
        }

        public void FinishFlip()
        {
            OnFinishFlip(this);
        }
    }
}
