using UnityEngine;

namespace QuaneRel.UI.Menu.Tables
{
    /// <summary>
    /// The grid of a leaderboard. A load marks the player's row in UserItemIndex (-1: not listed)
    /// and calls Refresh; the list binding calls Init once the new rows are laid out. Both scroll
    /// the grid so that the player's row is in view.
    /// </summary>
    public class LeaderboardsGridController : MonoBehaviour
    {
        private int _userItemIndex = -1;

        public int UserItemIndex
        {
            get { return _userItemIndex; }
            set { _userItemIndex = value; }
        }

        public void Refresh()
        {
            ScrollToUserItem();
        }

        public void Init()
        {
            ScrollToUserItem();
        }

        private void ScrollToUserItem()
        {
            var scrollView = GetComponentInParent<UIScrollView>();
            int count = transform.childCount;
            if (scrollView != null)
            {
                float position = count > 1 && _userItemIndex > 0 ? Mathf.Clamp01((float)_userItemIndex / (count - 1)) : 0f;
                scrollView.SetDragAmount(0f, position, true);
            }
        }
    }
}
