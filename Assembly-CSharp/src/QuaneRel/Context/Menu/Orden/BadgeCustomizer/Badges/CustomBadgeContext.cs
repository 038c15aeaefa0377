/*
 * Provides a default custom badge built from the first base, ornament and blazon in the badge
 * repository resource.
 */
namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges
{
    public class CustomBadgeContext : BadgeContext
    {
        public CustomBadgeContext(Badge badge) : base(badge)
        {
        }
        
        public static CustomBadgeContext Custom
        {
            get
            {
                // Each read of Custom loads the repository and builds a new context, and it throws
                // if the resource is missing or any list is empty. The child contexts get no
                // BadgeScreen or CustomBadge, and Configure is not called, so IsPremium stays at
                // its default.
                var badgesRepository = (BadgesRepository) UnityEngine.Resources.Load("UI/OrdenBadges/BadgesRepo", typeof(BadgesRepository));
                
                var @base = badgesRepository.GetAllBases()[0];
                var ornament = badgesRepository.GetAllOrnaments()[0];
                var blazon = badgesRepository.GetAllBlazons()[0];
                var badge = new Badge(@base, ornament, blazon, null);
                
                var baseContext = new BaseContext().Configure(@base);
                var ornamentContext = new OrnamentContext().Configure(ornament);
                var blazonContext = new BlazonContext().Configure(blazon);

                var context = new CustomBadgeContext(badge)
                {
                    Base = baseContext,
                    Ornament = ornamentContext,
                    Blazon = blazonContext
                };

                return context;
            }
        }
    }
}
