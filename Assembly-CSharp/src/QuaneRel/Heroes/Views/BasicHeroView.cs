/*
 * Base hero view that keeps the HeroDummy passed to Configure for subclasses to read; Reset does
 * nothing at this level.
 */
using QuaneRel.Heroes.Dummies;

namespace QuaneRel.Heroes.Views 
{

    public class BasicHeroView
    {
        protected HeroDummy _dummy;    

        public BasicHeroView()
        {
        }

        public virtual void Configure(HeroDummy dummy)
        {
            _dummy = dummy;
        }

        public virtual void Reset()
        {
            
        }
    }
}
