/*
 * Drives the crafting window. ShowWindow stores a recipe collection, optionally sets up the
 * profession tabs, and fills category groups with clickable recipe entries. Clicking an entry sets
 * ActiveRecipe and rebuilds the ingredient, requirement and result panel through
 * updateCurrentRecipe. Crafting and cancelling are handed to CraftingWindowManager, which reports
 * back through setProgressBar. Two shared lists, the allowed professions and categories, are
 * refilled by fillSortingList for whichever tab is being checked and then read by updateSorting,
 * so they must hold the current tab's filter when the list is built. While the window is open, the
 * player's OnRecipesChanged event triggers a full rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WindowCrafting : MonoBehaviour
{
	/// <summary>
	/// Tabs of the sorting bar. Awake creates one button per value in declaration order, and
	/// fillSortingList maps each value to its professions and categories.
	/// </summary>
	public enum ESortMode
	{
		Food,
		BuilderGeneric,
		BuilderWeapons,
		BuilderArmor,
		BuilderTrinkets,
		Alchemy,
		Pets,
		Upgrades
	}

	/// <summary>
	/// Assigned in Awake, so it points at the last instance that awoke.
	/// </summary>
	public static WindowCrafting Instance;

	/// <summary>
	/// When true, initSorting hides each tab whose filter matches no recipe in the current
	/// collection.
	/// </summary>
	public bool HideUnusedCartegories;
    public TextMeshProUGUI TxtHeader;
    public RectTransform CategoriesParent;

	public GameObject GOIngredientsSide;
	public VerticalLayoutGroup GOLayoutGroup;

	public ToggleGroup SortCategoryToggleGroup;
	public GameObject GOSorting;
	public RectTransform SortingButtonsParent;

	public RectTransform RecipesContainer;
	/// <summary>
	/// Vertical anchored positions for the recipe list. initSorting picks one depending on whether
	/// the sorting bar is visible.
	/// </summary>
	public float RecipesTopBase = -50;
	public float RecipesTopWithSorting = -110;
    public TextMeshProUGUI TxtRecipeHeader;
    public RectTransform UpgradesParent;
    public RectTransform IngredientsParent;
    public GameObject GORequirementsHeader;
    public GameObject GORequirementsList;
    public UIButtonExtended GOBtnCraft;
    public GameObject GOBtnCancel;
    public GameObject ProgressBar;
    public Image ProgressImage;
    public UISlotInterface ResultSlot;
    public GameObject GOUpgradeLearnedHint;
    public GameObject GOInventoryHint;
    public TextMeshProUGUI TxtInventoryHint;

    public BaseRecipe ActiveRecipe;

    /// <summary>
    /// Indexed in ESortMode order. The separator at index i sits directly after button i.
    /// </summary>
    private UISortingButton[]		m_sortingsButtons;
	private GameObject[]			m_sortingSeparators;

	/// <summary>
	/// Every recipe entry currently listed, used to move the selection highlight. resetWindow
	/// clears it along with the list.
	/// </summary>
	private List<UIInterfaceEntry>	m_allEntries;

    /// <summary>
    /// Fill rate of the progress bar per unit of DeltaTime, the inverse of the crafting time.
    /// </summary>
    private float m_progressTime;

	private RecipeCollection 		m_curCollection;
	private bool					m_allowSorting;
	/// <summary>
	/// Filter filled by fillSortingList. A recipe passes only when both its profession and its
	/// category are in these lists.
	/// </summary>
	private List<EProfession> 		m_Sorting_CraftingProfession;
	private List<ECraftingCategory>	m_Sorting_Categories;
	private ESortMode				m_curSortMode;

	public bool IsShowing { get { return m_window.IsOpen; } }
    private UIWindow m_window;
    /// <summary>
    /// Requirement row for the active recipe's crafting table, rechecked in Update as the player
    /// moves.
    /// </summary>
    private UINeededUpgradeEntry m_curCraftingTableEntry;
    private Vector3 m_lastPlayerPos;

    private void Awake()
    {
        Instance = this;

        m_window = GetComponent<UIWindow>();

		m_allEntries = new List<UIInterfaceEntry>();
		m_Sorting_CraftingProfession = new List<EProfession>();
		m_Sorting_Categories = new List<ECraftingCategory>();

		// Removes any children already under the parent before the buttons are built.
		resetParent(SortingButtonsParent);
		ESortMode[] sortingModes = (ESortMode[])Enum.GetValues(typeof(ESortMode));
		m_sortingsButtons = new UISortingButton[sortingModes.Length];
		m_sortingSeparators = new GameObject[sortingModes.Length];
		// Builds the bar as separator, button 0, separator, button 1, separator, and so on. The
		// leading separator is not stored, so initSorting never hides it.
		for(int i = 0; i < sortingModes.Length; ++i)
		{
			GameObject seperator1 = UISortingButton.createSeperator();
			if(i == 0)
			{
				seperator1.transform.SetParent(SortingButtonsParent, false);
				seperator1 = UISortingButton.createSeperator();
			}
			UISortingButton btn = UISortingButton.create();
			btn.SortMode = sortingModes[i];
			btn.updateIcon();
			// Only a toggle being turned on switches the tab.
			btn.Tab.onValueChanged.AddListener((b) => {
				if(b)
				{
					changeSortingTo(btn.SortMode);
				}
			});
			btn.Tab.group = SortCategoryToggleGroup;
			btn.transform.SetParent(SortingButtonsParent, false);
			m_sortingsButtons[i] = btn;
			seperator1.transform.SetParent(SortingButtonsParent, false);
			m_sortingSeparators[i] = seperator1;
		}

		// Starts on Food. refreshSorting marks that tab, but builds no list yet because no
		// collection is set.
		m_curSortMode = ESortMode.Food;
		refreshSorting();

        ResultSlot.setAmountText(0);
    }

    private void Update()
    {
        // Rechecks the crafting-table requirement only after the player has moved more than 0.1
        // units since the last check, not every frame.
        if (m_curCraftingTableEntry != null && ActiveRecipe != null)
        {
            var player = EntityManager.getCurrentPlayer();
            if (player != null && Vector3.Distance(m_lastPlayerPos, player.Position) > 0.1f)
            {
                m_lastPlayerPos = player.Position;
                m_curCraftingTableEntry.NeedCraftingTable(ActiveRecipe.CraftingTable);
            }
        }

        // Advances the bar by rate times DeltaTime and clamps it at 1. For example, a 4-second
        // craft gives a rate of 0.25, so the bar is full once DeltaTime has summed to 4.
        if (ProgressBar.activeSelf && m_progressTime > 0 && ProgressImage.fillAmount < 1)
        {
            float f = ProgressImage.fillAmount + (m_progressTime * SGTimeManager.Instance.DeltaTime);
            if (f > 1)
            {
                f = 1;
            }
            ProgressImage.fillAmount = f;
        }
    }

    /// <summary>
    /// Takes the crafting time, or 0 or less to end crafting. A positive time swaps the craft
    /// button for cancel and restarts the fill from 0.
    /// </summary>
    public void setProgressBar(float time)
    {
        GOBtnCraft.interactable = canCraftCurrentRecipe();

        if (time <= 0)
        {
            ProgressBar.SetActive(false);
            GOBtnCraft.gameObject.SetActive(true);
            GOBtnCancel.SetActive(false);
        }
        else
        {
            ProgressBar.SetActive(true);
            GOBtnCraft.gameObject.SetActive(false);
            GOBtnCancel.SetActive(true);
            ProgressImage.fillAmount = 0;
            m_progressTime = 1 / time;
        }
    }

    /// <summary>
    /// Each call adds an OnRecipesChanged handler and CloseWindow removes one, so opens and closes
    /// should be paired. The previous list and selection are cleared before the new collection is
    /// stored.
    /// </summary>
    public void ShowWindow(string header, RecipeCollection collection, bool allowSorting)
    {
        resetWindow();

        TxtHeader.text = header;
		m_curCollection = collection;
		m_allowSorting = allowSorting;
		// initSorting may change the current tab and leaves the filter lists set for it, which
		// updateSorting then reads.
		initSorting();
		updateSorting();
		m_window.Show();

        // to be updated whenever our recipes change
        EntityManager.getCurrentPlayer().OnRecipesChanged += OnRecipesChanged;
    }

    public void CloseWindow()
    {
        // just removing the recipes changed event
        EntityManager.getCurrentPlayer().OnRecipesChanged -= OnRecipesChanged;

        m_window.Hide();
        resetWindow();
    }

    /// <summary>
    /// Rebuilds the list for the current tab. The selection is dropped because resetWindow clears
    /// ActiveRecipe.
    /// </summary>
    void OnRecipesChanged(object sender, EventArgs args)
    {
        refreshSorting();
    }

    /// <summary>
    /// Highlights only the clicked entry; passing null unmarks all of them.
    /// </summary>
    private void updateClickedRecipe(UIInterfaceEntry clickedEntry)
    {
        foreach (UIInterfaceEntry entry in m_allEntries)
        {
            entry.SetMarked(entry == clickedEntry);
        }

        updateCurrentRecipe();
    }

    /// <summary>
    /// Rebuilds the right-hand panel from ActiveRecipe. With no recipe it only clears the panels,
    /// disables crafting and hides the ingredients side.
    /// </summary>
    public void updateCurrentRecipe()
    {
        resetParent(UpgradesParent);
        resetParent(IngredientsParent);
        ResultSlot.Unassign(true);
        ResultSlot.setAmountText(0);

        GOBtnCraft.interactable = canCraftCurrentRecipe();
        GOUpgradeLearnedHint.SetActive(hasUpgradeLearned());
        // The backpack hint appears only for a non-upgrade recipe whose upgrade is not already
        // learned.
        GOInventoryHint.SetActive(!hasUpgradeLearned() && ActiveRecipe != null && ActiveRecipe.Type != BaseRecipe.ERecipeType.Upgrade);
        GOIngredientsSide.SetActive(ActiveRecipe != null);

        if(ActiveRecipe != null)
        {
            Player player = EntityManager.getCurrentPlayer();
            CountedItem resultItem = ActiveRecipe.getResultPreview();
            // Random equipment recipes always show a count of 1. For other recipes, a count above
            // 1 selects the key with the NB suffix: a result of 3 items reads
            // CraftingWindow.Recipe.HeaderNB with 3.
            int count = ActiveRecipe.Type == BaseRecipe.ERecipeType.RandomEquipmentItem ? 1 : resultItem.Count;
            TxtRecipeHeader.text = CUtils.Format(UIManager.GetLngInterface("CraftingWindow.Recipe.Header" + (count > 1 ? "NB" : string.Empty)), count, resultItem.Item.getName());
            TxtInventoryHint.text = CUtils.Format(UIManager.GetLngInterface("CraftingWindow.Recipe.InBackpack"), player != null ? player.Backpack.CountItem(resultItem.Item) : 0);

            GORequirementsHeader.SetActive(ActiveRecipe.NeededUpgrades.Length > 0 || (ActiveRecipe.CraftingTable != ECraftingTable.None));
            GORequirementsList.SetActive(ActiveRecipe.NeededUpgrades.Length > 0 || (ActiveRecipe.CraftingTable != ECraftingTable.None));
            // The table entry is kept in m_curCraftingTableEntry so Update can recheck it as the
            // player moves.
            if (ActiveRecipe.CraftingTable != ECraftingTable.None)
            {
                m_curCraftingTableEntry = UINeededUpgradeEntry.create();
                m_curCraftingTableEntry.NeedCraftingTable(ActiveRecipe.CraftingTable);
                m_curCraftingTableEntry.transform.SetParent(UpgradesParent);
                m_curCraftingTableEntry.transform.localScale = Vector3.one;
            }
            foreach (string upgrade in ActiveRecipe.NeededUpgrades)
            {
                UINeededUpgradeEntry entry = UINeededUpgradeEntry.create();
                entry.SetUpgrade(upgrade);
                entry.transform.SetParent(UpgradesParent);
                entry.transform.localScale = Vector3.one;
            }

            foreach (BaseRecipe.NameAndNumber ingred in ActiveRecipe.ListIngredients)
            {
                UIInterfaceEntry entry = UIInterfaceEntry.create();
                entry.ShowNeededAmount(true);
                entry.SetItem(ingred.ToCountedItem());
                entry.transform.SetParent(IngredientsParent);
                entry.transform.localScale = Vector3.one;
            }

            UISlotObject result = UISlotObject.createSlotObject();
            result.setItem(resultItem);

            ResultSlot.setTextToNeed(false);
            ResultSlot.setAmountText(resultItem.Count);
			// Clears the slot again right before the new preview object is assigned.
			ResultSlot.Unassign(true);
			ResultSlot.Assign(result);
        }
    }

    /// <summary>
    /// Returns the window to an empty state, with no progress, no listed entries and no recipe
    /// selected.
    /// </summary>
    private void resetWindow()
    {
        GOIngredientsSide.SetActive(false);
        setProgressBar(0);
        m_allEntries.Clear();
        resetParent(CategoriesParent);

		ActiveRecipe = null;
        updateClickedRecipe(null);
    }

    /// <summary>
    /// Detaches each child before Destroy because Destroy is deferred to the end of the frame.
    /// Without detaching, childCount would not drop and the loop would never end.
    /// </summary>
    private void resetParent(Transform parent)
    {
        while (parent.childCount > 0)
        {
            Transform child = parent.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// False when no recipe is selected; otherwise the recipe checks the current player's
    /// requirements.
    /// </summary>
    private bool canCraftCurrentRecipe()
    {
        return ActiveRecipe != null ? ActiveRecipe.hasRequirements(EntityManager.getCurrentPlayer()) : false;
    }

    private bool hasUpgradeLearned()
    {
        return ActiveRecipe != null ? ActiveRecipe.hasUpgradeLearned(EntityManager.getCurrentPlayer()) : false;
    }

    /// <summary>
    /// Rechecks requirements at click time, because the button's interactable state was set at the
    /// last refresh.
    /// </summary>
    public void BtnCraft()
    {
		if(!canCraftCurrentRecipe())
		{
			return;
		}
        CraftingWindowManager.Instance.CraftRecipe(ActiveRecipe.ID);
    }

    public void BtnCancel()
    {
        CraftingWindowManager.Instance.CancelCrafting();
    }

	/// <summary>
	/// Switching tabs rebuilds the whole list and clears the selection.
	/// </summary>
	private void changeSortingTo(ESortMode newSortMode)
	{
		if(m_curSortMode == newSortMode)
		{
			return;
		}
		m_curSortMode = newSortMode;
		refreshSorting();
	}

	private void refreshSorting()
	{
		resetWindow();
		fillSortingList(m_curSortMode);
		markCurrentSortMode();
		updateSorting();
	}

	/// <summary>
	/// Setting isOn fires the toggle listener again, but changeSortingTo ignores it because the
	/// mode already matches, so no second rebuild happens.
	/// </summary>
	private void markCurrentSortMode()
	{
		foreach(UISortingButton sortButton in m_sortingsButtons)
		{
			sortButton.Tab.isOn = m_curSortMode == sortButton.SortMode;
			sortButton.setMarked(m_curSortMode == sortButton.SortMode);
		}
	}

	/// <summary>
	/// Shows or hides the sorting bar and moves the recipe list to match. With sorting on, each tab
	/// is tested by loading its filter into the shared lists, so the final fillSortingList is what
	/// leaves the current tab's filter in place.
	/// </summary>
	private void initSorting()
	{
		GOSorting.SetActive(m_allowSorting);
		RecipesContainer.anchoredPosition = new Vector2(RecipesContainer.anchoredPosition.x, m_allowSorting ? RecipesTopWithSorting : RecipesTopBase);
		if(m_allowSorting)
		{
			for(int i = 0; i < m_sortingsButtons.Length; ++i)
			{
				fillSortingList(m_sortingsButtons[i].SortMode);
				// A tab stays visible when hiding is off or when at least one recipe passes its
				// filter.
				bool doShow = !HideUnusedCartegories || m_curCollection.Where((BaseRecipe rec) => {return m_Sorting_Categories.Contains(rec.Category) && m_Sorting_CraftingProfession.Contains(rec.Profession);}).Count() > 0;
				m_sortingsButtons[i].gameObject.SetActive(doShow);
				m_sortingSeparators[i].SetActive(doShow);
			}
			UISortingButton curButton = m_sortingsButtons.FirstOrDefault((UISortingButton b) => b.SortMode == m_curSortMode);
			UISortingButton firstShown = m_sortingsButtons.FirstOrDefault((UISortingButton b) => b.gameObject.activeSelf);
			// If the remembered tab is now hidden, falls back to the first visible one. If no tab
			// is visible, the mode is kept.
			if(curButton != null && !curButton.gameObject.activeSelf && firstShown != null)
			{
				m_curSortMode = firstShown.SortMode;
				markCurrentSortMode();
			}
			fillSortingList(m_curSortMode);
		}
	}

	/// <summary>
	/// Replaces the shared filter with the one for sortMode. Each single-profession tab also
	/// accepts category None. Pets and Upgrades accept three professions but only their own
	/// categories.
	/// </summary>
	private void fillSortingList(ESortMode sortMode)
	{
		resetSorting();
		switch(sortMode)
		{
		case ESortMode.Food:
			m_Sorting_CraftingProfession.Add(EProfession.Chef);
				m_Sorting_Categories.Add(ECraftingCategory.None);
				m_Sorting_Categories.Add(ECraftingCategory.AdvancedIngredients);
				m_Sorting_Categories.Add(ECraftingCategory.GrilledFood);
				m_Sorting_Categories.Add(ECraftingCategory.SaladFood);
				m_Sorting_Categories.Add(ECraftingCategory.PanFood);
				break;
			case ESortMode.BuilderGeneric:
				m_Sorting_CraftingProfession.Add(EProfession.BuilderGeneric);
				m_Sorting_Categories.Add(ECraftingCategory.None);
				m_Sorting_Categories.Add(ECraftingCategory.Melting);
				m_Sorting_Categories.Add(ECraftingCategory.WoodWorking);
				m_Sorting_Categories.Add(ECraftingCategory.Tailoring);
				m_Sorting_Categories.Add(ECraftingCategory.Leatherwork);
				break;
			case ESortMode.BuilderWeapons:
				m_Sorting_CraftingProfession.Add(EProfession.BuilderWeapon);
				m_Sorting_Categories.Add(ECraftingCategory.None);
				m_Sorting_Categories.Add(ECraftingCategory.Sword);
				m_Sorting_Categories.Add(ECraftingCategory.Bow);
				m_Sorting_Categories.Add(ECraftingCategory.Scepter);
				break;
			case ESortMode.BuilderArmor:
				m_Sorting_CraftingProfession.Add(EProfession.BuilderArmor);
				m_Sorting_Categories.Add(ECraftingCategory.None);
				m_Sorting_Categories.Add(ECraftingCategory.HeadChain);
				m_Sorting_Categories.Add(ECraftingCategory.HeadLeather);
				m_Sorting_Categories.Add(ECraftingCategory.ChestChain);
				m_Sorting_Categories.Add(ECraftingCategory.ChestLeather);
				m_Sorting_Categories.Add(ECraftingCategory.ChestCloth);
				m_Sorting_Categories.Add(ECraftingCategory.HandChain);
				m_Sorting_Categories.Add(ECraftingCategory.HandLeather);
				m_Sorting_Categories.Add(ECraftingCategory.HandCloth);
				m_Sorting_Categories.Add(ECraftingCategory.Belt);
				m_Sorting_Categories.Add(ECraftingCategory.Feet);
				break;
			case ESortMode.BuilderTrinkets:
				m_Sorting_CraftingProfession.Add(EProfession.BuilderTrinket);
				m_Sorting_Categories.Add(ECraftingCategory.None);
				m_Sorting_Categories.Add(ECraftingCategory.Ring);
				m_Sorting_Categories.Add(ECraftingCategory.Amulet);
				m_Sorting_Categories.Add(ECraftingCategory.Back);
				break;
			case ESortMode.Alchemy:
				m_Sorting_CraftingProfession.Add(EProfession.Alchemist);
				m_Sorting_Categories.Add(ECraftingCategory.None);
				m_Sorting_Categories.Add(ECraftingCategory.Potions);
				m_Sorting_Categories.Add(ECraftingCategory.BuffPotion);
				break;
			case ESortMode.Pets:
				m_Sorting_CraftingProfession.Add(EProfession.Chef);
				m_Sorting_CraftingProfession.Add(EProfession.BuilderGeneric);
				m_Sorting_CraftingProfession.Add(EProfession.Alchemist);
				m_Sorting_Categories.Add(ECraftingCategory.Pets);
				break;
			case ESortMode.Upgrades:
				m_Sorting_CraftingProfession.Add(EProfession.Chef);
				m_Sorting_CraftingProfession.Add(EProfession.BuilderGeneric);
				m_Sorting_CraftingProfession.Add(EProfession.Alchemist);
				m_Sorting_Categories.Add(ECraftingCategory.UpgradeCooking);
				m_Sorting_Categories.Add(ECraftingCategory.UpgradeMelting);
				m_Sorting_Categories.Add(ECraftingCategory.UpgradeWoodWorking);
				m_Sorting_Categories.Add(ECraftingCategory.UpgradeTailoring);
				m_Sorting_Categories.Add(ECraftingCategory.UpgradeLeatherwork);
				m_Sorting_Categories.Add(ECraftingCategory.UpgradeAlchemy);
				break;
		}
	}

	private void resetSorting()
	{
		m_Sorting_CraftingProfession.Clear();
		m_Sorting_Categories.Clear();
	}

    /// <summary>
    /// Builds one group per category, with entries ordered by Level. With sorting, recipes are
    /// filtered and groups are ordered by the category's enum value. Without it, every recipe is
    /// listed and groups keep the order in which each category first appears.
    /// </summary>
    private void updateSorting()
    {
        if (m_curCollection == null)
        {
            return;
        }

		IEnumerable<IGrouping<ECraftingCategory, BaseRecipe>> sortedRecipes = m_allowSorting
			? m_curCollection
			.Where((BaseRecipe rec) => {return m_Sorting_Categories.Contains(rec.Category) && m_Sorting_CraftingProfession.Contains(rec.Profession);})
			.GroupBy((BaseRecipe rec) => { return rec.Category; })
			.OrderBy((IGrouping<ECraftingCategory, BaseRecipe> rec) => { return (int)rec.Key; })
			: m_curCollection.GroupBy((BaseRecipe rec) => { return rec.Category; });
        foreach (var recipesByCategory in sortedRecipes)
        {
            UICraftingCategory category = UICraftingCategory.create();
            category.CategoryName.text = UIManager.GetLngInterface("CraftingWindow.Category." + recipesByCategory.Key.ToString());
            category.transform.SetParent(CategoriesParent);
            category.transform.localScale = Vector3.one;

            foreach (var recipe in recipesByCategory.OrderBy((BaseRecipe rec) => { return rec.Level;}))
            {
                var entry = UIInterfaceEntry.create();
                entry.SetCheckmarked(recipe.hasUpgradeLearned(EntityManager.getCurrentPlayer()));
                entry.ShowNeededAmount(false);
                entry.SetForcedNumber(recipe.Type == BaseRecipe.ERecipeType.RandomEquipmentItem);
                entry.SetItem(recipe.getResultPreview());
                entry.transform.SetParent(category.ContentParent);
                entry.transform.localScale = Vector3.one;
                // Clicks are ignored while the progress bar shows, so the selection cannot change
                // during a craft.
                entry.OnClick += () =>
                {
                    if (ProgressBar.activeSelf)
                        return;

                    this.ActiveRecipe = recipe;
                    this.updateClickedRecipe(entry);
                };

                m_allEntries.Add(entry);
            }
        }

        // Nothing is selected after a rebuild, so crafting is disabled. The immediate layout
        // rebuild sizes the new groups in this frame.
        GOBtnCraft.interactable = false;
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)GOLayoutGroup.transform);
    }
}
