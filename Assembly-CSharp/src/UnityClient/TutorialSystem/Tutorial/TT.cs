/*
 * Holds a list of tutorial states and an active id; the constructor and Configure have empty
 * bodies.
 */
using System.Collections.Generic;

namespace UnityClient.TutorialSystem.Tutorial
{
    public class TT
    {
        public List<TutorialState> AllTutorials;
        public int ActiveTutorialId;

        public TT ()
        {

        }

        public void Configure ()
        {

        }
    }
}
