using System;
using System.Collections.Generic;
using QuaneRel.UI.Menu.Tables;

namespace QuaneRel.Contexts.TopScreen
{
    /// <summary>
    /// A top list of the top screen: it retrieves the top or searches by pattern into TableContext,
    /// then reports the end of loading (with a message, empty when rows were shown) and the rows.
    /// </summary>
    public abstract class AbstractTop
    {
        public event Action<string> OnLoadingOver;
        public event Action<List<UserCellContext>> OnDataRetrivedAndFilled;

        public LineListTableContext TableContext { get; set; }

        /// <summary>
        /// The pattern of the last search; empty for the top itself.
        /// </summary>
        public string LatestPattern { get; protected set; }

        public abstract bool IsRecentlyLoaded { get; }

        public abstract void Search(string pattern);

        public abstract void RetrieveTop();

        public void Clear()
        {
            LatestPattern = string.Empty;
            TableContext.Clear();
        }

        protected void InvokeLoadingOver(string message)
        {
            if (OnLoadingOver != null)
            {
                OnLoadingOver(message);
            }
        }

        protected void RaiseDataRetriveAndFilled(List<UserCellContext> content)
        {
            if (OnDataRetrivedAndFilled != null)
            {
                OnDataRetrivedAndFilled(content);
            }
        }
    }
}
