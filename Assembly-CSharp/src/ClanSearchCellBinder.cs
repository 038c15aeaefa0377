/*
 * Shows one clan row of a search list on Unity UI elements, taking every value from a
 * ClanCellContext. SetContext removes the handlers from the previous context, adds them to the new
 * one and then paints the whole row through ApplyContext. After that, change events on single
 * properties repaint only their own part (join text, population, control button, background), and
 * the context's OnUpdated event repaints everything. Awake gives each badge layer its own material
 * so that tinting it changes only this cell. The button handlers pass clicks on to the context,
 * and Dispose and OnDestroy remove the handlers.
 */
using EZData;
using static QuaneRel.UI.Menu.Leagues.LeagueProgress;
using QuaneRel.UI.Menu.Tables;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ClanSearchCellBinder : MonoBehaviour, IDirectBinder, IDisposable {

    public Image spline;
    public Image myBG;

    public Text place;

    public GameObject clanBlock;
    public Text clanName;
    public Text joinCondition;
    public Text population;
    public Text full;
    public Text controlActive;
    public Text controlInactive;

    public RawImage leagueIcon;
    public Image leagueStage;

    public Image badgePremium;
    public GameObject badgeNotPremium;
    public Image badgeFrame;
    public Image badgeMask;
    public Image badgePattern1;
    public Image badgePattern2;
    public Image badgeOrnament;
    public Image badgeBlazon;

    public Text clanXP;

    /// <summary>
    /// Grey used as the first badge tint and in place of pure white, which counts as "no tint".
    /// </summary>
    private static readonly Color _defaultColor = new Color(0.53f, 0.53f, 0.53f, 1f);

    private Shader _badgeShader;

    private ClanCellContext c;

	public void Awake()
	{
		InitBadge();
	}

	public void SetContext(Context ctx)
    {
		// Runs before the reassignment so that a reused cell stops repainting from its previous
		// context.
		UnsubscribeContext();
        // The cast gives null for any other context type; SubscribeContext skips null, but
        // ApplyContext reads c directly, so callers must pass a ClanCellContext.
        this.c = ctx as ClanCellContext;
        SubscribeContext();
        ApplyContext();
    }

    private void ApplyContext()
    {
        SetBG();

        // A row number of 0 becomes the string "0" in the context, and the place label is hidden
        // for it.
        place.enabled = !c.Number.Equals("0");
        place.text = c.Number;
        
        clanName.text = c.Name;

        SetJoinCondition();
        SetPopulation();
        SetControlButton();

        // Icon and stage are shown or hidden together, and sprites are only looked up when the
        // league is valid.
        leagueIcon.enabled = leagueStage.enabled = c.League.IsValid;
        if (c.League.IsValid)
        {
            leagueIcon.texture = c.League.Icon;
            leagueStage.sprite = SpriteSheetRepository.Instance.GetSpriteByName(c.League.Stage, "UI/leagues/roman/");
        }

        SetBadge();

        // XpProperty already holds the grouped text, so 1234567 XP shows as "1 234 567 XP".
        clanXP.text = c.XpProperty.GetValue() + " XP";
    }

    private void SetBadgeColorIfEnabled(Graphic graphic, Color newColor)
    {
        if (graphic != null && graphic.enabled)
        {
            // The frame always passes Color.white, so it always ends up grey; a layer whose colour
            // is pure white does too.
            if (newColor == Color.white) newColor = _defaultColor;
            // Sets the colour on the per-layer material made in InitBadge, so other cells keep
            // their tint.
            graphic.material.color = newColor;
        }
    }

	private void InitBadge()
	{
		// The field is per instance, so each cell looks the shader up once in Awake.
		if (_badgeShader == null)
		{
			_badgeShader = Shader.Find("UI/Badge");
		}
		badgeFrame.material = new Material(_badgeShader);
		badgePattern1.material = new Material(_badgeShader);
		badgePattern2.material = new Material(_badgeShader);
		badgeOrnament.material = new Material(_badgeShader);
		badgeBlazon.material = new Material(_badgeShader);
		badgeFrame.material.color = _defaultColor;
		badgePattern1.material.color = _defaultColor;
		badgePattern2.material.color = _defaultColor;
		badgeOrnament.material.color = _defaultColor;
		badgeBlazon.material.color = _defaultColor;
	}

    private void SetBadge()
    {
        // A premium badge is one sprite; otherwise the layered badge below is used and the premium
        // image stays hidden.
        badgePremium.enabled = c.OrdenBadge.IsPremium;
        badgePremium.sprite = c.OrdenBadge.PremiumSprite;

        badgeNotPremium.SetActive(!c.OrdenBadge.IsPremium);

        if (!c.OrdenBadge.IsPremium)
        {
            // Base
            badgeFrame.sprite = c.OrdenBadge.Base.Frame;
            // A layer with no sprite is disabled, and SetBadgeColorIfEnabled then leaves its
            // material alone.
            badgeFrame.enabled = badgeFrame.sprite != null;
            SetBadgeColorIfEnabled(badgeFrame, Color.white);

            // Mask
            badgeMask.sprite = c.OrdenBadge.Base.Frame;

            // WallPaper
            badgePattern1.sprite = c.OrdenBadge.Base.Pattern1;
            badgePattern1.enabled = badgePattern1.sprite != null;
            SetBadgeColorIfEnabled(badgePattern1, c.OrdenBadge.Base.ColorPattern1);

            badgePattern2.sprite = c.OrdenBadge.Base.Pattern2;
            badgePattern2.enabled = badgePattern2.sprite != null;
            SetBadgeColorIfEnabled(badgePattern2, c.OrdenBadge.Base.ColorPattern2);

            // Ornament
            badgeOrnament.sprite = c.OrdenBadge.Ornament.Icon;
            badgeOrnament.enabled = badgeOrnament.sprite != null;
            SetBadgeColorIfEnabled(badgeOrnament, c.OrdenBadge.Ornament.Color);

            // Blazon
            badgeBlazon.sprite = c.OrdenBadge.Blazon.Icon;
            badgeBlazon.enabled = badgeBlazon.sprite != null;
            SetBadgeColorIfEnabled(badgeBlazon, c.OrdenBadge.Blazon.Color);
        }
    }

    private void SetJoinCondition()
    {
        joinCondition.text = c.JoinConditionProperty.GetValue();
    }

    private void SetPopulation()
    {
        // When the clan is full, the "full" label takes the place of the member count.
        population.gameObject.SetActive(!c.IsFull);
        population.text = c.MembersCount;
        full.enabled = c.IsFull;
    }

    private void SetControlButton()
    {
        controlActive.gameObject.SetActive(c.ControlActive);
        controlInactive.gameObject.SetActive(!c.ControlActive);
        // Both labels get the same text, and SetActive above decides which one is visible.
        controlInactive.text = controlActive.text = c.ControlText;
    }

    private void SetBG()
    {
        // A highlighted row shows neither background; otherwise the player's own clan gets myBG
        // and the other rows get the spline.
        spline.enabled = !c.HighLighted && !c.IsLocal;
        myBG.enabled = !c.HighLighted && c.IsLocal;
    } 

    private void SubscribeContext()
    {
        if (c != null)
        {
			// OnUpdated is raised after the context's Update gets a server reply, so the whole row
			// is repainted.
			c.OnUpdated += ApplyContext;
            c.JoinConditionProperty.OnChange += SetJoinCondition;
            c.MembersCountProperty.OnChange += SetPopulation;
            // Member count and fullness both feed SetPopulation, so a change to either refreshes
            // both widgets.
            c.IsFullProperty.OnChange += SetPopulation;
            c.ControlActiveProperty.OnChange += SetControlButton;
            c.ControlTextProperty.OnChange += SetControlButton;
            c.IsLocalProperty.OnChange += SetBG;
        }
    }

    /// <summary>
    /// Must remove exactly the handlers SubscribeContext added, or an old context keeps driving
    /// this cell.
    /// </summary>
    private void UnsubscribeContext()
    {
        if (c != null)
        {
			c.OnUpdated -= ApplyContext;
			c.JoinConditionProperty.OnChange -= SetJoinCondition;
            c.MembersCountProperty.OnChange -= SetPopulation;
            c.IsFullProperty.OnChange -= SetPopulation;
            c.ControlActiveProperty.OnChange -= SetControlButton;
            c.ControlTextProperty.OnChange -= SetControlButton;
            c.IsLocalProperty.OnChange -= SetBG;
        }
    }

    public void Click()
    {
        c.ShowPopup();
    }

    public void ControlClick()
    {
        c.ControlButton();
    }


	public void Dispose()
	{
		UnsubscribeContext();
	}

    public void OnDestroy()
    {
        // Also runs on destroy, so a context that outlives the GameObject does not call into
        // destroyed UI.
        UnsubscribeContext();
    }

}
