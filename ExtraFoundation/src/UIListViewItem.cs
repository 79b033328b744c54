/*
 * A list-view cell component that records which cell slot it fills and which data index it shows,
 * and passes pointer clicks on to its owning list view. Initialize sets the owner and slot, and
 * BindData then sets the data index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ExtraFoundation.Components
{
    [AddComponentMenu("FastFinger/Extra/ListView Item")]
    public class UIListViewItem : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Stays -1 until BindData runs, so -1 means no data is bound yet.
        /// </summary>
        private int dataIndex = -1;
        public int DataIndex
        {
            get { return dataIndex; }
        }

        private int cellIndex = -1;
        public int CellIndex
        {
            get { return cellIndex; }
        }

        private UIListView listView = null;
        public UIListView ListView
        {
            get { return listView; }
            set { listView = value; }
        }

        public virtual void Initialize(UIListView listView, int index)
        {
            this.listView = listView;
            this.cellIndex = index;
        }

        /// <summary>
        /// Subclasses override this to fill the cell; the base version just stores the index and
        /// returns true.
        /// </summary>
        public virtual bool BindData(int index)
        {
            dataIndex = index;
            return true;
        }

        public virtual void OnSelect(int index)
        {
            
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Hands the whole cell to the owner, not just an index.
            listView.NotifySelectItem(this);
        }

        public virtual void ForcedRefresh(int index, params object[] datas)
        {

        }

        private void OnDestroy()
        {
            listView = null;
        }

    }
}
