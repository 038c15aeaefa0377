/*
 * Defines the blue and red nexus views, which differ only in the resource path of the object
 * passed to AbstractNexusView.
 */
using Uniject;
using UnityClient.Heroes.Views;


namespace QuaneRel.Heroes.Views
{
    public class BlueNexusView : AbstractNexusView
    {
        public BlueNexusView([Resource("GameEntities/Nexuses/Nexus_Blue")]TestableGameObject obj)
            :base(obj)
        { }
    }

    public class RedNexusView : AbstractNexusView
    {
        public RedNexusView([Resource("GameEntities/Nexuses/Nexus_Red")]TestableGameObject obj)
            :base(obj)
        { }
    }
}
