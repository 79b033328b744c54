/*
 * Shows a result either as three result items or as one special hand with a type image.
 * ShowSpecialElement stores the hand type, cards and sex, fills the special card slots and hides
 * the type image. ShowSpecialCard runs after it: it sorts and reveals the cards, then shows the
 * type image, either animated with audio or jumped to its end. The private ShowElement hides all
 * three items before choosing which view to show.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameWorld.UI.Elements
{
	public sealed class EqualResultElement : MonoBehaviour
	{
		public EqualResultItemElement HeadItem { get { return headItem; } }

		public EqualResultItemElement MidItem { get { return midItem; } }

		public EqualResultItemElement LastItem { get { return lastItem; } }

        private int sex = 0;

        [SerializeField]
		private EqualResultItemElement headItem;

		[SerializeField]
		private EqualResultItemElement midItem;

		[SerializeField]
		private EqualResultItemElement lastItem;

		[SerializeField]
		private GameObject specialItem;

		[SerializeField]
		private Image typeImage;

		private CardElement[] specialCards;

		private DG.Tweening.Core.ABSAnimationComponent imageAnima;

		private List<byte> cardDatas = new List<byte>();
		private GameCommon.Common.FullCardType fullCardType = default(GameCommon.Common.FullCardType);
		private void Awake()
		{
			specialCards = specialItem.GetComponentsInChildren<CardElement>(true);
		}

		public void ShowElement()
		{
			ShowElement(false);
		}

        public void ShowSpecialElement(GameCommon.Common.FullCardType type, List<byte> cards, bool male)
		{
			this.fullCardType = type;
			this.cardDatas = cards;
            this.sex = male ? 1 : 0;

			// Each card's slot gets CardData(0) until ShowSpecialCard fills it. cards.Count must
			// not exceed the number of CardElement children under specialItem.
			for (int i = 0; i < cards.Count; i++)
			{
				specialCards[i].FillData(new CardData(0));
			}
			typeImage.sprite = Utilities.CardAssets.LoadFull(type.ToString());
			typeImage.SetNativeSize();
			ShowElement(true);
		}

		public void ShowSpecialCard(bool anim)
		{
			// Sorting in place also reorders the caller's list, because ShowSpecialElement stored
			// the reference rather than a copy.
			cardDatas.Sort(GameCommon.Common.CardHelper.CompareByDesc);
			for (int i = 0; i < cardDatas.Count; i++)
			{
				specialCards[i].FillData(new CardData(i, cardDatas[i]));
			}
			typeImage.gameObject.SetActive(true);
			if (imageAnima == null)
			{
				imageAnima = typeImage.GetComponent<DG.Tweening.Core.ABSAnimationComponent>();
			}
			if (anim)
			{
				if (imageAnima != null)
				{
					imageAnima.tween.Restart(true);
				}
                GameWorld.audioManager.PlayAudio(fullCardType, sex);
			}
			else
			{
				if (imageAnima != null)
				{
					// Without animation the tween is completed at once, so the type image appears
					// in its end state and no sound plays.
					imageAnima.tween.Complete();
				}
			}
		}
		public void HideElement()
		{
			gameObject.SetActive(false);
		}

		private void ShowElement(bool special)
		{
			headItem.HideElement();
			midItem.HideElement();
			lastItem.HideElement();

			specialItem.gameObject.SetActive(special);
			typeImage.gameObject.SetActive(false);

			gameObject.SetActive(true);
		}
	}
}
