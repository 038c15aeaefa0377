/*
 * Builds the list of badge colour swatches and tracks the chosen primary and secondary colours.
 * The constructor loads a colour repository asset from Resources, and Initialize creates one
 * swatch context per stored colour through the Ninject kernel, stores the collection position as
 * its index and selects the first swatch. OpenPrimaryColor or OpenSecondaryColor points every
 * swatch at one slot and highlights the swatch matching that slot's current colour. A swatch's
 * Select then calls back into DeSelectColors and SelectPrimaryColor or SelectSecondaryColor, which
 * store the colour in the injected slot context and raise the matching event.
 */
using System;
using System.Linq;
using EZData;
using Ninject;
using Ninject.Parameters;
using UnityEngine;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
	public class BadgeColorPicker : EZData.Context, IInitializable
	{
	    readonly BadgesRepository _badgesRepo;
	    private readonly Ninject.IKernel _kernel;

	    public BadgeColorPicker(Ninject.IKernel kernel)
	    {
	        _badgesRepo = (BadgesRepository)Resources.Load("UI/OrdenBadges/BadgesRepo", typeof(BadgesRepository));
	        _kernel = kernel;
	    }
		
        /// <summary>
        /// The slot contexts are injected separately from the swatches; they hold the current
        /// colours that the Open methods compare against.
        /// </summary>
        [Inject]
        public BadgeColorContext PrimaryColor { get; set; } 

 		[Inject]
        public BadgeColorContext SecondaryColor { get; set; }

	    public void Initialize()
	    {
	        if (_badgesRepo.Colors != null)
	        {
	            var index = 0;
                foreach (var color in _badgesRepo.Colors)
                {
                    // Each swatch is resolved through the kernel rather than constructed here, so
                    // the kernel supplies its BadgeColorPicker argument.
                    var c = _kernel.Get<BadgeColorContext>();
                    c.Value = color;
                    // Index takes the value returned by Add, which Select uses to number its UI
                    // event.
                    c.Index = BadgeColors.Add(c);
                    index++;
                }    
	        }

            // A fresh swatch still has Primary at its default false, so this first selection takes
            // the secondary path and raises OnSecondaryColorSelected.
            BadgeColors.GetItem(0).Select();
	    }

	    public void OpenPrimaryColor()
	    {
            foreach (var badgeColor in BadgeColors.Items)
            {
                // Swatches are matched by colour value, not by index, so a slot colour that is not
                // in the list leaves none marked.
                badgeColor.Selected = badgeColor.Value == PrimaryColor.Value;
                // Setting Primary on every swatch routes the next Select to SelectPrimaryColor.
                badgeColor.Primary = true;
            }
            
            // Exactly one tab flag is set, for the bound UI to show which slot is being edited.
            PrimaryColorSelected = true;
            SecondaryColorSelected = false;
	    }

        public void OpenSecondaryColor()
        {
            foreach (var badgeColor in BadgeColors.Items)
            {
                badgeColor.Selected = badgeColor.Value == SecondaryColor.Value;
                badgeColor.Primary = false;
            }
            PrimaryColorSelected = false;
            SecondaryColorSelected = true;
        }

	    public void Close()
	    {
            PrimaryColorSelected = false;
            SecondaryColorSelected = false;
	        Visible = false;
	    }

        /// <summary>
        /// Called by each swatch's Select before that swatch marks itself.
        /// </summary>
        public void DeSelectColors()
        {
            foreach (var badgeColor in BadgeColors.Items)
            {
                badgeColor.DeSelect();
            }
        }



        public event Action<Color> OnPrimaryColorSelected;
        public event Action<Color> OnSecondaryColorSelected;

        /// <summary>
        /// The colour is stored before the event fires, so handlers reading PrimaryColor already
        /// see the new value.
        /// </summary>
        public void SelectPrimaryColor(Color color)
        {
            PrimaryColor.Value = color;
            if (OnPrimaryColorSelected != null)
            {
                OnPrimaryColorSelected(color);
            }
        }

        public void SelectSecondaryColor(Color color)
        {
            SecondaryColor.Value = color;
            if (OnSecondaryColorSelected != null)
            {
                OnSecondaryColorSelected(color);
            }
        }

        /// <summary>
        /// Unlike a swatch's visibility, the picker starts hidden.
        /// </summary>
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        private readonly Property<bool> _privatePrimaryColorSelectedProperty = new Property<bool>();

        public Property<bool> PrimaryColorSelectedProperty
        {
            get { return _privatePrimaryColorSelectedProperty; }
        }

        public bool PrimaryColorSelected
        {
            get { return PrimaryColorSelectedProperty.GetValue(); }
            set { PrimaryColorSelectedProperty.SetValue(value); }
        }

        private readonly Property<bool> _privateSecondaryColorSelectedProperty = new Property<bool>();

        public Property<bool> SecondaryColorSelectedProperty
        {
            get { return _privateSecondaryColorSelectedProperty; }
        }

        public bool SecondaryColorSelected
        {
            get { return SecondaryColorSelectedProperty.GetValue(); }
            set { SecondaryColorSelectedProperty.SetValue(value); }
        }

        private readonly Collection<BadgeColorContext> _privateBadgeColors = new Collection<BadgeColorContext>();

        public Collection<BadgeColorContext> BadgeColors
        {
            get { return _privateBadgeColors; }
        }

	}
}
