using UnityEngine;

namespace ExtraFoundation.Components
{
    public class UIListView : MonoBehaviour
    {
        /// <summary>
        /// The data index of the selected item, -1 while nothing is selected.
        /// </summary>
        private int selectedIndex = -1;
        public int SelectedIndex
        {
            get { return selectedIndex; }
        }

        /// <summary>
        /// The cells are the items under the list, in hierarchy order, inactive ones included.
        /// </summary>
        private UIListViewItem[] items = null;

        private void Awake()
        {
            items = GetComponentsInChildren<UIListViewItem>(true);
            for (int i = 0; i < items.Length; ++i)
            {
                items[i].Initialize(this, i);
            }
        }

        /// <summary>
        /// Binds data entries 0..count-1 to the cells in order and hides the cells left over or
        /// refused by BindData; the selection is cleared.
        /// </summary>
        public void SetDataCount(int count)
        {
            selectedIndex = -1;
            for (int i = 0; i < items.Length; ++i)
            {
                items[i].gameObject.SetActive(i < count && items[i].BindData(i));
            }
        }

        /// <summary>
        /// Passes datas to every shown item with its data index.
        /// </summary>
        public void ForcedRefresh(params object[] datas)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                if (items[i].gameObject.activeSelf)
                {
                    items[i].ForcedRefresh(items[i].DataIndex, datas);
                }
            }
        }

        /// <summary>
        /// Selects the clicked item's data entry and tells every shown item which entry it is.
        /// </summary>
        public void NotifySelectItem(UIListViewItem item)
        {
            selectedIndex = item.DataIndex;
            for (int i = 0; i < items.Length; ++i)
            {
                if (items[i].gameObject.activeSelf)
                {
                    items[i].OnSelect(selectedIndex);
                }
            }
        }
    }
}
