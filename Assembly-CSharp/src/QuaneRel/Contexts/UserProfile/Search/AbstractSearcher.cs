/*
 * Base for searchers that fill a shared LineListTableContext with results: subclasses run the
 * searches, record the pattern used and raise OnSearchOver with a message when one ends.
 */
using System;
using QuaneRel.UI.Menu.Tables;

namespace QuaneRel.Contexts.UserProfile.Search
{
    public abstract class AbstractSearcher
    {
        public string LatestPattern { get; protected set; }
        public LineListTableContext Table { get; set; }

        /// <summary>
        /// Table must be assigned first, or Table.Clear() throws.
        /// </summary>
        public void Clear()
        {
            LatestPattern = string.Empty;
            Table.Clear();
        }
        
        #region Search and callbacks
        public  event   Action<string>  OnSearchOver;

        public  abstract    void        Search(string pattern);
        public  abstract    void        SearchDefault();
        public  abstract    void        SearchRecommendations();
        protected void                  InvokeSearchOver(string mes)
        {
            if (OnSearchOver != null) OnSearchOver(mes);
        }
        #endregion
    }
}
