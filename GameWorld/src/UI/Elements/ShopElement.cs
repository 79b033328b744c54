/*
 * One shop slot: ShopPanel matches id against product ids and writes the title and price texts.
 */
using UnityEngine;
using UnityEngine.UI;
using UISystem;
using GameProtocol.Protocols;
using DG.Tweening;
using GameWorld.Utilities;

namespace GameWorld.UI.Elements
{
    public class ShopElement : MonoBehaviour
    {
        public int id = 0;
        public Text title = null;
        public Text price = null;
    }
}
