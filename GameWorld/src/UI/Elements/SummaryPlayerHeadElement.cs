/*
 * Player head for the final report that, after the base fill, shows the player's id as "ID: <id>".
 */
using UISystem;
using UnityEngine;
using UnityEngine.UI;

namespace GameWorld.UI.Elements
{
    public class SummaryPlayerHeadElement : PlayerHeadElement
    {
        [SerializeField] private Text idText = null;

        public override void FillData(PlayerHeadElement data)
        {
            base.FillData(data);

            idText.text = string.Format("ID: {0}", data.PlayerInfo.PlayerId);
        }
    }
}
