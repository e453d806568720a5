/*
 * Builds the construction menu, with a left column of category buttons and a right scroll list of
 * building panels for the selected category. Start finds the current in-game window and its
 * BuildingPanel. Init then finds both grids by child path and calls Build. Build spawns one
 * CategorySelection button per name in eBuildingShopCategory. It sets each button's lock state,
 * level requirement and count of buildings still buildable, then selects a start-up category.
 * SelectCategory handles every switch: it marks the matching button selected, destroys the panels
 * in _buildingPanelList and refills the list through one of the two panel builders.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BuildBuildingWindow : MonoBehaviour
{
    /// <summary>
    /// Taken from the current in-game window in Start and used here only to set the window title.
    /// </summary>
    public BuildingPanel Panel;
	
    /// <summary>
    /// When left as NONE, Build selects its own start-up category. Any other value is selected
    /// instead.
    /// </summary>
    public eBuildingShopCategory forceStartUpCategory = eBuildingShopCategory.NONE;
	

    private GameObject leftGridCategory = null;
    private UIGrid leftUIGrid = null;

    private GameObject rightGridScroll = null;
    private UIGrid rightUIGrid = null;
    private UIScrollView _rightScrollView = null;

    /// <summary>
    /// Every panel spawned into the right grid. SelectCategory destroys and clears these before
    /// spawning a new set.
    /// </summary>
    List<GameObject> _buildingPanelList = new List<GameObject>();
    /// <summary>
    /// One entry per spawned category button. An entry can be null when the prefab has no
    /// CategorySelection, so readers skip nulls.
    /// </summary>
    List<CategorySelection> _categoryPanelList = new List<CategorySelection>();

    void Start()
    {
        // Without the GUI manager or a current window, Start returns before Init, so no grid or
        // button is built.
        if (GUIManager.Instance == null)
        {
            return;
        }

        UIPanel inGamePanel = GUIManager.Instance.GetCurrentInGameWindow();

        if(inGamePanel == null)
        {
            return;
        }

        Panel = inGamePanel.GetComponent<BuildingPanel>();


        // Deactivating and then reactivating the background makes its components go through
        // OnDisable and OnEnable again.
        GameObject backgrouundObj = base.transform.FindChild("Background").gameObject;
        if (backgrouundObj != null)
        {
            backgrouundObj.SetActive(false);
            backgrouundObj.SetActive(true);
        }


        //Initialize our UIGrids and scrollview 
        Init();
    }




    void Init()
    {
        Transform TransformTag = null;
        TransformTag = transform.FindChild("Left/PanelLeft/Grid");
        if (TransformTag != null)
        {
            leftGridCategory = TransformTag.gameObject;
        }
        TransformTag = transform.FindChild("Right/PanelRight/Grid");
        if (TransformTag != null)
        {
            rightGridScroll = TransformTag.gameObject;
        }


        // Build and both panel builders need these grids, so the window stops here with nothing
        // built if either path is missing.
        if(leftGridCategory == null || rightGridScroll == null)
        {
            Debug.LogError("Error initializing grids!");
            return;
        }

        _rightScrollView = rightGridScroll.GetComponent<UIScrollView>();


        // The UIGrid may sit on a child of the found object, so both searches include children.
        leftUIGrid = leftGridCategory.GetComponentInChildren<UIGrid>();
        rightUIGrid = rightGridScroll.GetComponentInChildren<UIGrid>();

        
        if(Panel)
        {
            Panel.SetTitle(Language.Get("CONSTRUCTION_MENU", "Buildings"));
        }

        Build();
    }

    /// <summary>
    /// Builds category bar.
    /// </summary>
    private void Build()
    {
        GameObject obj2Spawn = null;

        UnityEngine.Object CategorySelectionButton = Resources.Load("GUI/Buttons/CategorySelectionButton");
        CategorySelection categorySelection = null;
        // ATTACK is the default. It becomes PRODUCTION when the mansion is at level 1 or more, and
        // a non-NONE forceStartUpCategory overrides either at the end.
        eBuildingShopCategory startUpCategory = eBuildingShopCategory.ATTACK;

        string[] buildingshopcats = Enum.GetNames(typeof(eBuildingShopCategory));
        // One button per enum name, in declaration order. The grid lays them out after the loop.
        for (int i = 0; i < buildingshopcats.Length; i++)
        {
            obj2Spawn = Instantiate(CategorySelectionButton, leftGridCategory.transform.position, Quaternion.identity) as GameObject;
            obj2Spawn.transform.parent = leftGridCategory.transform;
            // Setting transform.parent keeps the world scale, so the local scale is reset to one
            // to take on the grid's scale.
            obj2Spawn.transform.localScale = Vector3.one;

            Transform labelTag = obj2Spawn.transform.FindChild("Label");
            UILabel label = (labelTag != null) ? labelTag.GetComponent<UILabel>() : null;

            if (label != null)
                label.text = Language.Get("CATEGORY_" + buildingshopcats[i], "Buildings");
            
            //default
            bool unlocked = (buildingshopcats[i] != "SUPPORT");
            // The flag above is true when the category is shown as locked. It activates the Lock
            // child, greys the icon and is negated into CategorySelection.Unlocked. Only SUPPORT
            // starts open, and the checks below open the others. levelreq goes to the button and
            // stays 1 unless DECORATIVE is still locked.
            int levelreq = 1;


            // PRODUCTION opens at mansion level 1 and then also becomes the start-up category.
            if(buildingshopcats[i] == "PRODUCTION")
            {
                // Make this unlocked when we unlock the mansion
                if(BuildingManager.Instance.GetMansionLevel() >= 1)
                {
                    unlocked = false;
                    startUpCategory = eBuildingShopCategory.PRODUCTION;
                }
                else
                {
                    levelreq = 1;
                }
            }

            // DEFENSE opens at the same mansion level 1 as PRODUCTION.
            if(buildingshopcats[i] == "DEFENSE") // make this lock with the mansion
            {               
                if(BuildingManager.Instance.GetMansionLevel() >= 1)
                {
                    unlocked = false;
                }
                else
                {
                    levelreq = 1;
                }
            }

            // ATTACK opens once a distillery of level 1 or more exists.
            if(buildingshopcats[i] == "ATTACK" && BuildingManager.Instance.GetBuildingLevel(eBuildingType.DISTILLERY) >= 1) // make this lock with distillery instead of mansion
            {
                unlocked = false;
            }

            // DECORATIVE opens after two conquered colonies. Until then it carries a level
            // requirement of 2.
            if(buildingshopcats[i] == "DECORATIVE")
            {
                if (GameManager.Instance.LocalPlayerData.GetTotalConqueredColonies() >= 2)
                {
                    unlocked = false;
                }
                else
                {
                    levelreq = 2;
                }
            }

            Transform imageTag = obj2Spawn.transform.FindChild("Image");
            if (imageTag != null && imageTag.gameObject != null)
            {
                string spriteName = string.Empty;

                if (buildingshopcats[i] == "PRODUCTION")
                {
                    spriteName = "economy_icon";
                }
                else if (buildingshopcats[i] == "ATTACK")
                {
                    spriteName = "damage_icon";
                }
                else if (buildingshopcats[i] == "DECORATIVE")
                {
                    spriteName = "decorative_icon";
                }
                else if (buildingshopcats[i] == "DEFENSE")
                {
                    spriteName = "defensive_buildings_icon";
                }
                else if (buildingshopcats[i] == "SUPPORT")
                {
                    spriteName = "support_icon";
                }

                UISprite icon = imageTag.gameObject.GetComponent<UISprite>();
                if (icon != null && icon.atlas != null)
                {
                    icon.spriteName = spriteName;
                    // Locked categories get a grey, half-transparent icon, and open ones are
                    // white.
                    icon.color = unlocked ? new Color(0.5f, 0.5f, 0.5f, 0.5f) : Color.white;
                }
            }


            Transform lockTag = obj2Spawn.transform.FindChild("Lock");
            if(lockTag != null && lockTag.gameObject != null)
            {
                // The Lock child is shown exactly when the category is locked.
                NGUITools.SetActive(lockTag.gameObject, unlocked);
            }

            categorySelection = obj2Spawn.GetComponent<CategorySelection>();
            if (categorySelection != null)
            {

                eBuildingShopCategory category = eBuildingShopCategory.NONE;
                // Turns the enum name back into its value. category stays NONE if parsing fails.
                ToolKit.TryParseEnum<eBuildingShopCategory>(ref category, buildingshopcats[i]);

                categorySelection.ParentPanel = this;
                categorySelection.category = category;

                // Counts the buildings in this category that are still below their maximum amount.
                // For example, three buildings with one already at its cap give 2, which the
                // button shows as its badge.
                int S_BuilldingCounter = 0;
                {
                    List<BuildingBaseData> buildingsDatalist = new List<BuildingBaseData>();

                    BuildingManager.Instance.GetBuildingsByShopCategory(ref buildingsDatalist, category);

                    for (int j = 0; j < buildingsDatalist.Count; ++j)
                    {
                        BuildingBaseData bd = buildingsDatalist[j];
                        if (bd == null)
                            continue;

                        int amountbuilt = BuildingManager.Instance.GetAmountOfBuilding(bd.BuildingType);
                        int maxamount = BuildingManager.Instance.GetMaxAmountOfBuilding(bd.BuildingType);
                        if(amountbuilt < maxamount)
                            S_BuilldingCounter += 1;
                    }
                }

                categorySelection.SetBuildsAvailable(S_BuilldingCounter);
                categorySelection.Unlocked = !unlocked;
                categorySelection.LevelReq = levelreq;
            }

            // Added even when null, so the list keeps one entry per spawned button.
            _categoryPanelList.Add(categorySelection);
        }



        if (leftUIGrid)
        {
            // repositionNow makes the grid lay out the new buttons, and the enclosing draggable
            // panel is reset to its start position.
            leftUIGrid.repositionNow = true;
            
            //reposition the UIPanel
            var uiPanel = NGUITools.FindInParents<UIDraggablePanel>(leftUIGrid.gameObject);
            if (uiPanel)
            {
                uiPanel.ResetPosition();
            }
        }

        // SelectCategory also fills the right list, so the window opens with buildings already
        // shown.
        if(forceStartUpCategory == eBuildingShopCategory.NONE)
        {
            SelectCategory(startUpCategory);
        }
        else
        {
            SelectCategory(forceStartUpCategory);
        }
    }

    /// <summary>
    /// Gets the category of the currently selected category.
    /// </summary>
    /// <returns>The selected catagory.</returns>
    public eBuildingShopCategory GetSelectedCategory()
    {
        CategorySelection active = null;


        // Returns the category of the first non-null button whose Selected is true. Returns NONE
        // when no button is selected or the list is empty.
        foreach (CategorySelection categorySelection in _categoryPanelList)
        {
            active = categorySelection;
            if (active == null)
            {
                continue;
            }

            if (active.Selected)
            {
                return active.category;
            }
        }

        return eBuildingShopCategory.NONE;
    }


    public void SelectCategory(eBuildingShopCategory category)
    {

        // NONE leaves the current selection and panels untouched.
        if (category == eBuildingShopCategory.NONE)
            return;

        CategorySelection active = null;


        foreach (CategorySelection categorySelection in _categoryPanelList)
        {
            active = categorySelection;
            if (active == null)
            {
                continue;
            }

            // Only buttons with a matching category become selected, and all others are
            // deselected.
            active.Selected = active.category == category;
        }



        //DELETE EVERYTHING!
        for (int i = 0; i < _buildingPanelList.Count; ++i)
        {

            // DestroyImmediate removes the old panels at once, so they are no longer children of
            // the grid when it lays out the new set.
            DestroyImmediate(_buildingPanelList[i]);
        }
        _buildingPanelList.Clear();
        

        // DECORATIVE uses the store prefab in manager order. Every other category uses the
        // standard prefab, sorted.
        if (category != eBuildingShopCategory.DECORATIVE)
        {
            buildBuildingPanels(category);
        }
        else
        {
            buildStoreBuildingPanels();
        }




        if (rightUIGrid)
        {
            // Lays out the new panels and scrolls the list back to its start.
            rightUIGrid.repositionNow = true;
        }

        if (_rightScrollView)
        {
            _rightScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Spawns one StorePremiumBuilding panel per non-null DECORATIVE building, in the order the
    /// manager returns them, and records each one in _buildingPanelList.
    /// </summary>
    private void buildStoreBuildingPanels()
    {
        GameObject obj2Spawn;

        UnityEngine.Object storePremiumBuildingButton = Resources.Load("GUI/Buttons/StorePremiumBuilding");

        int bpCount = 0;

        List<BuildingBaseData> _buildablesDatalist = new List<BuildingBaseData>();

        BuildingManager.Instance.GetBuildingsByShopCategory(ref _buildablesDatalist, eBuildingShopCategory.DECORATIVE);

        for (int i = 0; i < _buildablesDatalist.Count; ++i)
        {
            BuildingBaseData bd = _buildablesDatalist[i];
            if (bd == null)
                continue;



            obj2Spawn = Instantiate(storePremiumBuildingButton, rightGridScroll.transform.position, Quaternion.identity) as GameObject;
            // Names run BuildingPanel 0, 1, 2 and so on, counting only spawned panels.
            obj2Spawn.name = "BuildingPanel " + bpCount++;


            obj2Spawn.transform.parent = rightGridScroll.transform;
            obj2Spawn.transform.localScale = Vector3.one;

            BuildBuildingPanel bb_panel = obj2Spawn.GetComponent<BuildBuildingPanel>();
            if (bb_panel)
            {
                // The panel gets its data before Init and Refresh, which are called in that order.
                bb_panel.buildingBase = bd;
                bb_panel.Init();
                bb_panel.Refresh();
            }

            _buildingPanelList.Add(obj2Spawn);
        }
    }

    /// <summary>
    /// Spawns one Building_Item panel per building of the category, ordered by
    /// SortWithAvailability. Nothing is spawned if the prefab fails to load, which leaves the right
    /// grid empty.
    /// </summary>
    private void buildBuildingPanels(eBuildingShopCategory category)
    {
        GameObject obj2Spawn;

        UnityEngine.Object buildingPanel = Resources.Load("GUI/Buttons/Building_Item");

        if (buildingPanel == null)
            return;

        int bpCount = 0;

        List<BuildingBaseData> buildingsDatalist = new List<BuildingBaseData>();

        BuildingManager.Instance.GetBuildingsByShopCategory(ref buildingsDatalist, category);
        
        buildingsDatalist.Sort(SortWithAvailability);

        for (int i = 0; i < buildingsDatalist.Count; ++i)
        {
            BuildingBaseData bd = buildingsDatalist[i];

            // LIGHTHOUSE gets no panel here. The counter is not advanced for it, so panel names
            // stay consecutive.
            if (bd.BuildingType == eBuildingType.LIGHTHOUSE)
            {
                continue;
            }

            obj2Spawn = Instantiate(buildingPanel, rightGridScroll.transform.position, Quaternion.identity) as GameObject;
            obj2Spawn.name = "Upgrade Panel " + bpCount++;
            obj2Spawn.transform.parent = rightGridScroll.transform;
            obj2Spawn.transform.localScale = Vector3.one;

            BuildBuildingPanel bb_panel = obj2Spawn.GetComponent<BuildBuildingPanel>();
            if (bb_panel)
            {
                bb_panel.buildingBase = bd;
                bb_panel.Init();
                bb_panel.Refresh();
            }

            _buildingPanelList.Add(obj2Spawn);
        }
    }

    /// <summary>
    /// Comparison for List.Sort, using CanBuild with a second argument of 0. Buildable entries come
    /// first, and ties are ordered by ascending Priority. For example, if a is buildable with
    /// Priority 5 and b is not, the result is -1 and a goes first. If both are buildable with
    /// Priority 3 and 7, the result is -4 and a again goes first.
    /// </summary>
    private int SortWithAvailability(BuildingBaseData a, BuildingBaseData b)
    {
        bool aBuildable = BuildingManager.Instance.CanBuild(a.BuildingType, 0);
        bool bBuildable = BuildingManager.Instance.CanBuild(b.BuildingType, 0);

        if (aBuildable == bBuildable)
            return a.Priority - b.Priority;

        return aBuildable ? -1 : 1;
    }

}
