/*
 * Shows a leave-room vote with a live countdown, and defines a plain data holder for message
 * boxes. FillData sets both texts, the button state, the deadline and the two click handlers, then
 * activates the object. A click hands the element itself to whichever handler FillData stored.
 * Update redraws the timer each frame while the object is active, until HideElement deactivates
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameWorld.UI.Elements
{
	/// <summary>
	/// Leave-room vote box with agree/reject buttons and a countdown to an end time given in ticks.
	/// </summary>
	public sealed class LeaveRoomMsgElement : MonoBehaviour
	{
		public bool Active { get { return gameObject.activeSelf; } }

		[SerializeField]
		private Text message;

		[SerializeField]
		private Text subMessage;

		[SerializeField]
		private Text timer;

		[SerializeField]
		private Button agreeBtn;

		[SerializeField]
		private Button rejectBtn;

		/// <summary>
		/// Replaced on each FillData call; a null handler makes its button click do nothing.
		/// </summary>
		private Action<LeaveRoomMsgElement> onAgreeHandler;

		private Action<LeaveRoomMsgElement> onRejectHandler;

		private DateTime endTime;

		public void OnAgreeButtonClicked()
		{
			if (onAgreeHandler != null)
			{
				onAgreeHandler?.Invoke(this);
			}
		}

		public void OnRejectButtonClicked()
		{
			if (onRejectHandler != null)
			{
				onRejectHandler?.Invoke(this);
			}
		}

		public void FillData(string msg, string subMsg, long time, bool btnInteractable = true, Action<LeaveRoomMsgElement> agreeHandler = null, Action<LeaveRoomMsgElement> rejectHandler = null)
		{
			UpdateMessage(msg);
			UpdateSubMessage(subMsg);
			ChangeBtnInteractable(btnInteractable);
			// time is DateTime ticks, compared with local DateTime.Now in Update.
			endTime = new DateTime(time);
			onAgreeHandler = agreeHandler;
			onRejectHandler = rejectHandler;
			gameObject.SetActive(true);
		}

		public void UpdateMessage(string msg)
		{
			message.text = msg;
		}

		public void UpdateSubMessage(string msg)
		{
			subMessage.text = msg;
		}

		public void ChangeBtnInteractable(bool interactable)
		{
			agreeBtn.interactable = interactable;
			rejectBtn.interactable = interactable;
		}

		public void HideElement()
		{
			gameObject.SetActive(false);
		}

		private void Update()
		{
			// Shows only Minutes and Seconds, so hours are dropped, and seconds print without
			// padding, e.g. "1:5".
			var span = endTime - DateTime.Now;
			// Example: a span of exactly one hour has Minutes 0 and Seconds 0, so this branch
			// shows "0"; a span of minus 30 seconds also lands here.
			if (span.Seconds <= 0 && span.Minutes <= 0)
            {
				timer.text = "0";
				return;
            }
			timer.text = string.Format("{0}:{1}", span.Minutes, span.Seconds);
		}
	}
	
	/// <summary>
	/// Copying this struct copies the delegate and array references, not the arrays themselves.
	/// </summary>
	public struct MessageBoxData
	{
		public string title;

		public string message;

		public bool isLeftEnter;

		public bool showCloseButton;

		public string enterName;

		public Action<MessageBoxElement, object[]> enterHandler;

		public object[] enterArgs;

		public string cancelName;

		public Action<MessageBoxElement, object[]> cancelHandler;

		public object[] cancelArgs;
	}
}
