/*
 * Drives the arsenal weapon carousel, with one list of gear per weapon category and a swipeable
 * strip of weapon graphics for each list. Init fills the per-category lists from the available
 * gear and sorts them. ResetNavigator then builds one graphic per item in the
 * SwitchNavigatorClass, so item and graphic indices line up. OnEnable, Start and the category
 * buttons scroll the strip to the item to show; swipe, touch and event handlers move it
 * afterwards. After every move, UpdateCurrentItem pushes the selected gear to ArsenalUI, the
 * rotation controller and the gift panel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ArsenalWeaponController : MonoBehaviour
{

    /// <summary>
    /// Set by the first Awake. Later copies keep the first instance and disable themselves.
    /// </summary>
    public static ArsenalWeaponController instance;

    [SerializeField]
    GameObject parentForAllCategories;

    /// <summary>
    /// Fetched in Init and again in SetUpCurrentCategoryAndButton. Its per-category graphics lists
    /// are indexed in parallel with itemsHolderList.
    /// </summary>
    private SwitchNavigatorClass navigator;
    public AudioClip swipeSound;

    [HideInInspector]
    public string requestItem;

    public GameObject CurrentItemGraphic
    {
        get
        {
            return navigator.CurrentItemGraphic;
        }
    }

    public GameObject next;
    public GameObject previous;

    /// <summary>
    /// The value is consumed by the next OnEnable, which turns it back to true. A false here only
    /// affects that one scroll.
    /// </summary>
    public bool IsWeaponAnimatingAllow
    {
        set
        {
            isWeaponAnimatingAllow = value;
        }
    }

   


    public bool swipeIsAllowed = false;

    UnityHelpers.Sequence scheduledAllowed;
    /// <summary>
    /// Static, so it is shared across scene reloads. OnDestroy clears it so that the next
    /// controller's Start can run its delayed roll-in.
    /// </summary>
    static bool reRolled = false;

    private List<GearItem> collection;

    private bool isWeaponAnimatingAllow = true;

    
    /// <summary>
    /// An index from CategoryToInt, so the default 2 starts on the assault rifle list.
    /// </summary>
    int currentCategory = 2;

    private List<GearItemsHolder> itemsHolderList = new List<GearItemsHolder>();
  
   public GearItem CurrentItem
    {
        get
        {
            // Uses the navigator's current position within the current category as an index into
            // that category's items. This relies on ResetNavigator creating graphics in the same
            // order as items.
            return itemsHolderList[currentCategory].items[navigator.itemsGraphicsHolderList[currentCategory].currentItem];
        }
    }

    public void WeaponLoadedWasFinished(GearItem.GearItemCategory category)
    {
        // Counts weapons whose loading finished in a category. OnEnable compares the count with
        // the category's item count to pick the SwitchToRight mode.
        itemsHolderList[CategoryToInt(category)]._countOfLoadedWeapons++;
    }
    private int CategoryToInt(GearItem.GearItemCategory category)
    {
        // The returned indices match the order in which Init adds the holders to itemsHolderList.
        // Any other category gives -1, which only OnItemBecameAvailableInArsenal checks for.
        if (category == GearItem.GearItemCategory.PISTOL)
            return 0;
        else if (category == GearItem.GearItemCategory.SMG)
            return 1;
        else if (category == GearItem.GearItemCategory.ASSAULT_RIFLE)
            return 2;
        else if (category == GearItem.GearItemCategory.SHOTGUN)
            return 3;
        else if (category == GearItem.GearItemCategory.HEAVY_RIFLE)
            return 4;
        else if (category == GearItem.GearItemCategory.SNIPER_RIFLE)
            return 5;
        else return -1;
    }

    public void SetCurrentCattegory(GearItem.GearItemCategory category)
    {
        // Unlike SetUpCurrentCategoryAndButton, this updates the index in the controller,
        // navigator and UI but does not re-run OnEnable to scroll the strip.
        int index = CategoryToInt(category);
        currentCategory = index;
        navigator.CurrentCategory = index;

        ArsenalUI.instance.SetWhichButtonWasPressed(index);
    }

    public void OnDestroy()
    {
        // Lets a future controller's Start perform the delayed roll-in again.
        reRolled = false;
        // Unregisters the same two handlers that Init registers.
        EvtBase<EvtDelegate<GearItem>>.Unregister("GearItem.BECAME_AVAILABLE_IN_ARSENAL", OnItemBecameAvailableInArsenal);
        EvtBase<EvtDelegate<string, string>>.Unregister("PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", OnItemEquippedToSlot);
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("secound instance error");
            // The duplicate stays in the scene but inactive as a component, so its Update and
            // Start-driven setup do not run.
            enabled = false;
        }
    }

    void Start()
    {



        // Init may already have run if another script called it before Start.
        if (!inited)
        {
           
            Init();
        }

        swipeIsAllowed = true;

        // dontReroll starts true, so only the very first Start skips the roll-in. After that it
        // stays false and later controllers roll in unless reRolled is already set.
        if (dontReroll)
        {
            dontReroll = false;
            reRolled = true;
        }

        if (!reRolled)
        {
            // Moves the strip a full list length to the left before the delayed call scrolls back
            // right to the target item.
            navigator.SwitchToLeft(currentCategory, itemsHolderList[currentCategory].items.Count, true, false, false);
            UnityHelpers.Delayed.Call(0.17f, delegate
            {
                swipeIsAllowed = true;
                // The item to show takes priority and is cleared once found. If it is not in the
                // current category, id stays 0.
                if (EquipmentManager.Instance.itemToShow != null)
                {
                    int id = 0;
                    int index = 0;
                    foreach (var item in itemsHolderList[currentCategory].items)
                    {
                        if (EquipmentManager.Instance.itemToShow != null && item == EquipmentManager.Instance.itemToShow)
                        {
                            id = index;
                            EquipmentManager.Instance.itemToShow = null;
                            break;
                        }
                        index++;
                    }

                    // Counts back from the last index. With 5 items and a target at index 1, the
                    // strip moves right by 3. A target at the last index needs no move.
                    int toSwitch2 = (itemsHolderList[currentCategory].items.Count - 1) - id;
                    if (toSwitch2 > 0)
                    {
                        navigator.SwitchToRight(currentCategory, toSwitch2, true, true, velocityMult: 2.0f);
                    }
                    reRolled = true;
                }
                else
                {
                    int id = 0;
                    int index = 0;
                    foreach (var item in itemsHolderList[currentCategory].items)
                    {
                        // Falls back to the first WeaponItem equipped in the "weapon" slot, or
                        // index 0 if none is found.
                        if (PersistentDataAccessors.ItemIsEquippedInSlot("weapon", item.itemKey) && item.GetType().Name == "WeaponItem")
                        {
                            id = index;
                            break;
                        }
                        index++;
                    }
                    int toSwitch2 = (itemsHolderList[currentCategory].items.Count - 1) - id;
                    if (toSwitch2 > 0)
                    {
                        navigator.SwitchToRight(currentCategory, toSwitch2, true, true, velocityMult: 2.0f);
                    }
                    reRolled = true;
                }
            });
        }
        // Sets the category in the navigator and UI and calls OnEnable, which performs the visible
        // scroll to the item to show.
        SetUpCurrentCategoryAndButton(currentCategory);
        UpdateButtons(false, 0);
    }

    bool inited = false;

    public void Init()
    {
        if (!inited)
        {
            // Set first so that re-entrant or repeated calls skip the whole setup.
            inited = true;

            // The six holders are added in CategoryToInt order and find their graphics parents by
            // child name under parentForAllCategories.
            itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.PISTOL,parentForAllCategories.transform.FindChild("PISTOL").gameObject));
            itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.SMG, parentForAllCategories.transform.FindChild("SMG").gameObject));
            itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.ASSAULT_RIFLE, parentForAllCategories.transform.FindChild("ASSAULT").gameObject));
            itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.SHOTGUN, parentForAllCategories.transform.FindChild("SHOTGUN").gameObject));
            itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.HEAVY_RIFLE, parentForAllCategories.transform.FindChild("HEAVY").gameObject));
            itemsHolderList.Add(new GearItemsHolder(GearItem.GearItemCategory.SNIPER_RIFLE, parentForAllCategories.transform.FindChild("SNIPER").gameObject));

            navigator = GetComponent<SwitchNavigatorClass>();

            navigator.Init();

            navigator.onSwitchEnd = delegate ()
            {
                // значит только что закончилась анимация переключения - надо обновить номер текущей позиции
                UpdateCurrentItem();
            };



            // Instant switches refresh the current item the same way animated ones do.
            navigator.onSwitchImmediatelly = delegate ()
            {
                UpdateCurrentItem();
            };

            collection = EquipmentManager.Instance.GetAllAvailableGears();

            for (int i = 0; i < itemsHolderList.Count; i++)
            {
                itemsHolderList[i].items = new List<GearItem>();
            }
                
            // Only gear flagged AvailableInArsenal is listed. Each item goes to the first holder
            // whose category matches, and gear with no matching holder is dropped.
            foreach (var component in collection)
            {
                if (component.AvailableInArsenal)
                {    
                    for (int i = 0; i < itemsHolderList.Count; i++)
                    {
                        if (component.category == itemsHolderList[i].Category)
                        {
                            itemsHolderList[i].items.Add(component);
                            break;
                        }
                    }             
                }                
            }

            for (int i = 0; i < itemsHolderList.Count; i++)
            {
                // Sorting happens before ResetNavigator, so graphics are created in sorted order.
                itemsHolderList[i].items.Sort(SortByWeaponPowerAscending);
            }

            ResetNavigator();

            // Both registrations happen once per initialised controller and are undone in
            // OnDestroy.
            EvtBase<EvtDelegate<GearItem>>.Register("GearItem.BECAME_AVAILABLE_IN_ARSENAL", OnItemBecameAvailableInArsenal);
            EvtBase<EvtDelegate<string, string>>.Register("PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", OnItemEquippedToSlot);
        }
    }

    private void OnItemEquippedToSlot(string itemKey, string slot)
    {
        // A change to the shown item simply refreshes it. Otherwise, only "weapon" slot changes
        // update a single graphic's skin.
        if (CurrentItem.itemKey == itemKey)
            UpdateCurrentItem();
        else if (slot == "weapon")
        {
            var weapon = EquipmentManager.Instance.GetSecondaryWeapon();
            // Searches the category of the secondary weapon for the changed itemKey. The checks
            // below tolerate a graphics list shorter than the item list.
            for (int i = 0; i < itemsHolderList[CategoryToInt(weapon.category)].items.Count; i++)
            {
                if (itemsHolderList[CategoryToInt(weapon.category)].items[i].itemKey == itemKey)
                {
                    WeaponContainerScript weaponContainer = null;

                    if (   navigator != null 
                        && navigator.itemsGraphicsHolderList.Count > CategoryToInt(weapon.category) 
                        && navigator.itemsGraphicsHolderList[CategoryToInt(weapon.category)].itemsGraphics.Count > i
                        && navigator.itemsGraphicsHolderList[CategoryToInt(weapon.category)].itemsGraphics[i] != null)
                    {
                        weaponContainer = navigator.itemsGraphicsHolderList[CategoryToInt(weapon.category)].itemsGraphics[i].GetComponent<WeaponContainerScript>();
                    }

                    if (weaponContainer)
                    {
                        // Reloads the equipped skin material and re-keys the container. Both
                        // values come from the secondary weapon, not from the matched list entry.
                        weaponContainer.LoadSkinFromBundle(PersistentDataAccessors.GetEquippedSkinItem(weapon).inGameMaterialName);
                        weaponContainer.SetKeyForEmptyWeaponContainer(weapon, PersistentDataAccessors.GetEquippedSkinItem(weapon));
                    }
                }
            }
        }
    }

    void OnItemBecameAvailableInArsenal(GearItem gear)
    {
        // The gear goes into its own category's list. Duplicates are ignored.
        int gearCategory = CategoryToInt(gear.category);
        if (gearCategory < 0)
            return;
        if (!itemsHolderList[gearCategory].items.Contains(gear))
        {
            // The position of the insert does not matter, because the sort right after it decides
            // the final order.
            itemsHolderList[gearCategory].items.Insert(0, gear);

            itemsHolderList[gearCategory].items.Sort(SortByWeaponPowerAscending);

            // Rebuilds the graphics of every category, not only the changed one, so that the
            // parallel indices stay aligned.
            ResetNavigator();
            UpdateCurrentItem();
        }
    }

    // from bad to good
    int SortByWeaponPowerAscending(GearItem a, GearItem b)
    {
        // weapon item always is best
        WeaponItem aa = a as WeaponItem;
        // Gear that is not a WeaponItem sorts before every weapon. Weapons sort by MaxWeaponPower,
        // so powers 50 and 30 give 20 and the 30-power weapon comes first.
        WeaponItem bb = b as WeaponItem;
        if (aa == null && bb == null) return 0;
        if (aa == null) return -1;
        if (bb == null) return 1;
        return aa.MaxWeaponPower - bb.MaxWeaponPower;
    }

    void ResetNavigator()
    {
        for (int j = 0; j < itemsHolderList.Count; j++)
        {
            // On the first call the graphics lists may still be null, so there is nothing to
            // destroy.
            if (navigator.itemsGraphicsHolderList[j].itemsGraphics != null)
            {
                for (int i = 0; i < navigator.itemsGraphicsHolderList[j].itemsGraphics.Count; i++)
                {
                    // Deactivating first hides the old graphic at once, whenever its destruction
                    // actually completes.
                    navigator.itemsGraphicsHolderList[j].itemsGraphics[i].SetActive(false);
                    NGUITools.Destroy(navigator.itemsGraphicsHolderList[j].itemsGraphics[i]);
                }
            }

            int index = 0;
            Transform arsenalWeaponsParentTransform = itemsHolderList[j]._weaponsParent.transform;
            navigator.itemsGraphicsHolderList[j].itemsGraphics = new List<GameObject>(itemsHolderList[j].items.Count);
            foreach (var item in itemsHolderList[j].items)
            {
                var weaponItem = item as WeaponItem;

                // fill container with proper skin from persistent
                var key = PersistentDataAccessors.GetEquippedSkin(item.itemKey);
                // The shared container prefab is configured before each Instantiate, so every
                // clone carries the key of its own item.
                GameObject pref = GunPrefabLoaderToMenuScript.instance.ContainerForWeaponPrefab;
                if (string.IsNullOrEmpty(key))
                {
                    // default
                    pref.GetComponent<WeaponContainerScript>().SetKeyForEmptyWeaponContainer(weaponItem, null);
                }
                else
                {
                    // custom skin
                    pref.GetComponent<WeaponContainerScript>().SetKeyForEmptyWeaponContainer(weaponItem, weaponItem.GetSkinWithId(key));
                }

                GameObject go = Instantiate(pref) as GameObject;
                Vector3 originalScale = go.transform.localScale;
                go.transform.parent = arsenalWeaponsParentTransform;
                // Reparenting keeps the world scale, so the local scale is then forced to one
                // under the category parent.
                go.transform.localScale = Vector3.one;
                // try to set icon for ui
                if (item is WeaponItem && !string.IsNullOrEmpty(key))
                {
                    // Uses the icon of the equipped skin when one matches and has a non-empty
                    // sprite name. Otherwise the clone keeps its sprite.
                    foreach (var skin in (item as WeaponItem).availableSkins)
                    {
                        if (skin.uniqueKey == key)
                        {
                            string spriteName = skin.iconTextureName;
                            if (!string.IsNullOrEmpty(spriteName))
                            {
                                UISprite s = go.GetComponent<UISprite>();
                                if (s != null)
                                {
                                    s.spriteName = spriteName;
                                }
                            }
                            break;
                        }
                    }
                }
                // Added in item order, so graphic i belongs to item i of the same category.
                navigator.itemsGraphicsHolderList[j].itemsGraphics.Add(go);

                index++;
            }
        }
    }

    void OnEnable()
    {
         

        // Before Init there are no lists or graphics, so nothing happens.
        // SetUpCurrentCategoryAndButton also calls this method directly to re-lay out the strip.
        if (inited)
        {
            GearItem itemToShow = EquipmentManager.Instance.itemToShow;

            GearItem backupItemToShow = EquipmentManager.Instance.itemToShow;
            // Without an explicit item to show, the secondary weapon is searched for and the
            // primary weapon is the backup match.
            if (itemToShow == null)
            {
                itemToShow = EquipmentManager.Instance.GetSecondaryWeapon();
                backupItemToShow = EquipmentManager.Instance.GetPrimaryWeapon();

            }

            // Exactly the current category's weapon parent ends up active.
            for (int i = 0; i < itemsHolderList.Count; i++)
            {
                if (itemsHolderList[i]._weaponsParent.activeSelf == true)
                    itemsHolderList[i]._weaponsParent.SetActive(false);

                if (currentCategory == i)
                    itemsHolderList[i]._weaponsParent.SetActive(true);
            }

            int currentItemKeyIndex = currentCategory;

            int id = 0;
            int index = 0;
            foreach (var item in itemsHolderList[currentItemKeyIndex].items)
            {

                // The first item that matches either key wins and clears itemToShow. When nothing
                // matches, id stays 0.
                if (item.itemKey == itemToShow.itemKey || (backupItemToShow != null && item.itemKey == backupItemToShow.itemKey))
                {
                    id = index;
                    EquipmentManager.Instance.itemToShow = null;
                    break;
                }
                index++;
            }

            // do not remove this line
            int toSwitch = (itemsHolderList[currentItemKeyIndex].items.Count - 1) - id;
            // The fourth argument is true only when the target is already the last item, in which
            // case no right switch follows.
            navigator.SwitchToLeft(currentItemKeyIndex, itemsHolderList[currentItemKeyIndex].items.Count, true, toSwitch == 0, false);
            swipeIsAllowed = true;
            scheduledAllowed = null;

            // do not remove this line
            if (toSwitch > 0)
            {
                // The first flag is true while some weapons of this category are still loading, or
                // while animation is turned off, or both.
                navigator.SwitchToRight(currentItemKeyIndex, toSwitch, itemsHolderList[currentItemKeyIndex]._countOfLoadedWeapons < itemsHolderList[currentItemKeyIndex].items.Count || !isWeaponAnimatingAllow, true, velocityMult: 2.0f);

            }
            else
            {
                // No switch will fire onSwitchEnd, so the item is refreshed and its preview is
                // created here instead.
                UpdateCurrentItem();

                // vot zdesj 13 otvechaet za properu
                navigator.CurrentItemGraphic.GetComponent<WeaponContainerScript>().CreateCurrentWeaponInThisContainer(1.0f, WeaponPreviewType.Rotate, 13);
            }

            reRolled = true;


            UpdateButtons(false, 0);

            // Restores the default, so a false set through IsWeaponAnimatingAllow lasts for a
            // single OnEnable.
            if (!isWeaponAnimatingAllow)
            {
                isWeaponAnimatingAllow = true;
            }
        }
    }

    void OnDisable()
    {
        GunPrefabLoaderToMenuScript.instance.ExitFromArsenal();

        swipeIsAllowed = false;
        // Aborts any pending sequence so it cannot change state while the arsenal is hidden.
        if (scheduledAllowed != null)
        {
            scheduledAllowed.Abort();
            scheduledAllowed = null;
        }
    }
    void Update()
    {
        if (requestItem != null)
        {
            int xp = 0;
            // xp is the requested item's position in the full collection, not in one category. The
            // strip steps one page at a time toward it from currentPage.
            foreach (var x in collection)
            {
                if (x.itemKey == requestItem)
                {
                    int pages = xp - currentPage;
                    int sign = pages < 0 ? -1 : 1;
                    // pages moves one step toward zero on each pass, so the loop ends even when a
                    // switch fails. For xp 3 and currentPage 1 it tries SwitchToRight twice, and
                    // currentPage advances only on the switches that succeed.
                    while (pages != 0)
                    {
                        bool changed = sign < 0 ? navigator.SwitchToLeft(currentCategory, 1, true, false, true) : navigator.SwitchToRight(currentCategory, 1, true, true, 1f);
                        if (changed)
                            currentPage += sign;
                        pages -= sign;
                    }
                    break;
                }
                xp++;
            }
            // Cleared even when no gear has that key, so an unknown key is tried only once.
            requestItem = null;
        }
    }

    public void SellAll()
    {
        // Wipes every PlayerPrefs entry, not just arsenal data, and then refreshes the shown item.
        PlayerPrefs.DeleteAll();
        UpdateCurrentItem();
    }

    public void UpdateCurrentItem(bool anim = false)
    {

        GearItem g = CurrentItem;

        // Does nothing unless the current graphic exists and is active in the hierarchy.
        if (null != navigator.CurrentItemGraphic && navigator.CurrentItemGraphic.activeInHierarchy)
        {
            WeaponRotatingController.instance.SetObjectToRotate(navigator.CurrentItemGraphic.transform, false);

            if (null != g)
            {
                    // Bought and unbought weapons both go to ArsenalUI.Show through separate
                    // methods.
                    if (PersistentDataAccessors.ItemIsBought(g))
                    {
                        UpdateCurrentItemUnlocked(anim);
                    }
                    else
                    {
                        UpdateCurrentItemLocked(anim);
                    }

                UpdateButtons(false, 0);
                if (null != FreeGiftPanel.Instance)
                {
                    // The gift sign is considered only for a weapon that is neither primary,
                    // secondary nor bought. It is shown only when the reward reason is non-empty.
                    if (CurrentItem.itemKey != EquipmentManager.Instance.GetPrimaryWeapon().itemKey
                        && CurrentItem.itemKey != EquipmentManager.Instance.GetSecondaryWeapon().itemKey
                        && !EquipmentManager.Instance.GetBoughtWeapons().Contains(CurrentItem)
                       )
                    {
                        // show reward sign
                        string reason = WeaponRewardManager.GetWeaponRewardReason(g.itemKey);
                        FreeGiftPanel.Instance.gameObject.SetActive(!string.IsNullOrEmpty(reason));
                        FreeGiftPanel.Instance.SetReason(WeaponRewardManager.GetWeaponRewardReason(g.itemKey));
                    }
                    else
                    {
                        FreeGiftPanel.Instance.gameObject.SetActive(false);
                    }
                }
            }
        }

    }

    void UpdateCurrentItemUnlocked(bool anim = false)
    {

        GearItem g = CurrentItem;

        GearItem gearItem = g;

        if (ArsenalUI.instance != null)
        {
            if (gearItem is WeaponItem)
            {
                ArsenalUI.instance.Show(g);
            }
        }
    }

    void UpdateCurrentItemLocked(bool anim = false)
    {

        GearItem g = CurrentItem;
        GearItem gearItem = g;

        if (ArsenalUI.instance != null)
        {
            if (gearItem is WeaponItem)
            {
                ArsenalUI.instance.Show(g);
            }
        }
    }

    int GetPagesFromVelocity(float velocity)
    {
        // Thresholds are checked in order. A velocity of 42 gives 3 pages, and above the last
        // threshold each further 5 adds one page, so 70 gives 6 + 2 = 8.
        float[] vels = { 30f, 40f, 45f, 50f, 55f, 60f };
        if (velocity <= vels[0])
        {
            return 1;
        }
        if (velocity <= vels[1])
        {
            return 2;
        }
        if (velocity <= vels[2])
        {
            return 3;
        }
        if (velocity <= vels[3])
        {
            return 4;
        }
        if (velocity <= vels[4])
        {
            return 5;
        }
        if (velocity <= vels[5])
        {
            return 6;
        }
        return 6 + Mathf.RoundToInt((velocity - vels[5]) / 5f);
    }

    bool touchBegan = false;
    Vector2 previousOffset = Vector2.zero;

    public void SwipeRightDetected(float velocity)
    {

        if (swipeIsAllowed)
        {
            int pages = GetPagesFromVelocity(velocity);
            // currentPage moves one step in the swipe's direction when the switch succeeds,
            // whatever the page count.
            bool changed = navigator.SwitchToRight(currentCategory, pages, false, true, 1f);

            if (changed)
            {
                currentPage++;
            }
            if (changed && swipeSound)
                NGUITools.PlaySound(swipeSound);

            if (changed)
            {
                // Clearing touchBegan stops TouchEnd from snapping the strip back after a
                // successful swipe.
                touchBegan = false;
                UpdateButtons(true, pages);
            }

        }
    }

    public void SwipeLeftDetected(float velocity)
    {
        if (swipeIsAllowed)
        {

            int pages = GetPagesFromVelocity(velocity);
            bool changed = navigator.SwitchToLeft(currentCategory, pages, false, true, true);

            if (changed)
            {
                currentPage--;
            }

            if (changed && swipeSound)
                NGUITools.PlaySound(swipeSound);

            if (changed)
            {
                touchBegan = false;
                UpdateButtons(false, pages);
            }

        }
    }

    void UpdateButtons(bool right, int pages)
    {

        // The button states are predicted for after the pending move. A right move passes +pages
        // to the right check and -pages to the left check, and a left move the reverse.
        previous.SetActive(navigator.SwitchRightAvailableAfter(right ? pages : -pages));
        next.SetActive(navigator.SwitchLeftAvailableAfter(right ? -pages : pages));
    }

    public void TouchBegin()
    {        
        touchBegan = true;
        previousOffset = Vector2.zero;
    }

    public void TouchEnd()
    {
        if (touchBegan)
        {
            touchBegan = false;
            previousOffset = Vector2.zero;
            navigator.RestoreOriginalPositions();
        }
        // Item rotation is re-enabled on every touch end, even without a matching TouchBegin.
        WeaponRotatingController.instance.IsRotatingAllow = true;
    }

    public static bool dontReroll = true;

    int currentPage;

    public void TouchMove(Vector2 offset)
    {
        // offset is treated as cumulative since TouchBegin, so only the change since the last
        // accepted offset is passed. After a rejected move the baseline resets to zero, and the
        // next call passes the whole offset.
        if (navigator.MoveItemsFreely(offset - previousOffset))
        {
            previousOffset = offset;
        }
        else
        {
            previousOffset = Vector2.zero;
        }
    }

    public void ClickDetected()
    {
        navigator.RestoreOriginalPositions();
    }

    

    public void CategoryButtonPressed(int whatCategory)
    {
        NGUITools.PlaySound(ArsenalUI.instance.Menu01ButtonSound);
        SetUpCurrentCategoryAndButton(whatCategory);
    }

    private void SetUpCurrentCategoryAndButton(int whatCategory)
    {
        currentCategory = whatCategory;

        // Re-fetched here because Start calls this method and the field may not yet be set by Init
        // in every path.
        navigator = GetComponent<SwitchNavigatorClass>();
        navigator.CurrentCategory = whatCategory;
        ArsenalUI.instance.SetWhichButtonWasPressed(whatCategory);
        // Re-runs the OnEnable layout so that the new category becomes the only active parent and
        // is scrolled to its item to show.
        OnEnable();
    }
}
