/*
 * Listener contract for Animator state enter, exit and loop notifications, each receiving the
 * animator, state info and layer index.
 */
using UnityEngine;

namespace CoreFoundation.Utilities
{
	/// <summary>
	/// 动作机状态事件监听器
	/// </summary>
	public interface IMecanimEventListener
	{
		void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
		void OnStateLoop(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
	}
}
