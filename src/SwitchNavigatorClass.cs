/*
 * Runs a horizontal carousel of weapon graphics for each gear category. One GameObjectsHolder per
 * category tracks its item list, its current index and a busy flag. Init reads five anchor
 * positions from named children of navigatePoints and creates holders for six categories, whose
 * itemsGraphics lists must hold items before StretchItems lays a category out. SwitchToLeft and
 * SwitchToRight move up to four neighbouring items between anchors, either tweened through
 * Sequence actions or placed at once, and multi-page moves recurse one page at a time. Delayed
 * callbacks clear the busy flag and advance the index, so switches requested while a tween runs
 * are refused.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityHelpers;

/// <summary>
/// Carousel state for one category: item graphics in display order, the index shown at pointCenter,
/// and a flag that is set while a tween runs so new switches return false.
/// </summary>
public class GameObjectsHolder
{
    public GearItem.GearItemCategory Category;
    public List<GameObject>          itemsGraphics;
    public bool                      isSwitchInProgress = false;
    int                              c = 0;
    public GameObjectsHolder(GearItem.GearItemCategory category)
    {
        Category = category;
        currentItem = 0;
    }
    public int currentItem
    {
        get { return c; }
        set { c = value; }
    }
}

public class SwitchNavigatorClass : MonoBehaviour
{
    public static SwitchNavigatorClass instance = null; //Global instance

    /// <summary>
    /// onSwitchEnd is raised when an animated single-page step advances its index;
    /// onSwitchImmediatelly is raised by SwitchToRight after an instant single step or when the
    /// switch is refused.
    /// </summary>
    public delegate void OnSwitchEnd();
    public OnSwitchEnd onSwitchEnd;
    public delegate void OnSwitchImmediatelly();
    public OnSwitchImmediatelly onSwitchImmediatelly;

    public GameObject navigatePoints;
    public List<GameObjectsHolder> itemsGraphicsHolderList = new List<GameObjectsHolder>();
    public float switchDuration = 0.3f;
    private bool inited = false;

    bool resetSequences = false;
    int  currentCategory = 0;
    public int CurrentCategory
    {
        get { return currentCategory; }
        set { currentCategory = value; resetSequences = true; }
    }
    public int currentItem { get; private set; }
    /// <summary>
    /// Reads the holder's own currentItem for the current category, not the class-level currentItem
    /// property.
    /// </summary>
    public GameObject CurrentItemGraphic { get { return itemsGraphicsHolderList[currentCategory].itemsGraphics[itemsGraphicsHolderList[currentCategory].currentItem]; } }
    public List<Sequence> listOfCurrentSequences = new List<Sequence>();

    /// <summary>
    /// The anchors are read once by Init. The border points flank the centre, and the hidden points
    /// are where items parked by a switch are deactivated.
    /// </summary>
    public Vector3 pointCenter { get; private set; }
    public Vector3 pointLeftBorder { get; private set; }
    public Vector3 pointRightBorder { get; private set; }
    
    public Vector3 pointLeftHidden { get; private set; }
    public Vector3 pointRightHidden { get; private set; }

    bool switchInProgress = false;
    /// <summary>
    /// The first instance becomes the global one; later copies disable themselves but stay in the
    /// scene.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Debug.Log("secound instance error");
            enabled = false;
        }
    }
    void Start ()
    {
        if (!inited)
            Init();
	}

    /// <summary>
    /// Init is public and guarded, so it can be called before Start runs and a second call adds no
    /// more holders. The order of the Add calls fixes the category indices, from 0 for PISTOL to 5
    /// for SNIPER_RIFLE, which every category argument indexes.
    /// </summary>
    public void Init()
    {
        if (!inited)
        {
            inited = true;
            pointCenter = navigatePoints.transform.FindChild("pointCenter").transform.localPosition;
            pointLeftBorder = navigatePoints.transform.FindChild("pointLeftBorder").transform.localPosition;
            pointRightBorder = navigatePoints.transform.FindChild("pointRightBorder").transform.localPosition;
            pointLeftHidden  = navigatePoints.transform.FindChild("pointLeftHidden").transform.localPosition;
            pointRightHidden = navigatePoints.transform.FindChild("pointRightHidden").transform.localPosition;
            itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.PISTOL));
            itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.SMG));
            itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.ASSAULT_RIFLE));
            itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.SHOTGUN));
            itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.HEAVY_RIFLE));
            itemsGraphicsHolderList.Add(new GameObjectsHolder(GearItem.GearItemCategory.SNIPER_RIFLE));
        }
    }

    /// <summary>
    /// Snaps one category into its starting layout. Item 0 goes to pointCenter with its weapon
    /// preview created, item 1 goes just right of pointRightBorder, and every later item is
    /// deactivated at pointRightHidden. The holder's index is then reset to 0.
    /// </summary>
    public void StretchItems(int category)
    {
        int iterator = 0;
        foreach (var item in itemsGraphicsHolderList[category].itemsGraphics)
        {
            Vector3 targetPos = Vector3.zero;
            if (iterator == 0)
            {
                targetPos = pointCenter;
                item.GetComponent<WeaponContainerScript>().CreateCurrentWeaponInThisContainer(1, WeaponPreviewType.Rotate, GlobalArmory.GlobalArmory.Layers.ArsenalCrate);
            }
            else if (iterator == 1)
            {
                // The centre is shifted right by half the x scale, so an item with x scale 2 sits
                // 1 unit right of the border.
                targetPos = pointRightBorder + new Vector3(item.transform.localScale.x * 0.5f, 0, 0);
            }
            else if (iterator > 1)
            {
                targetPos = pointRightHidden;
                item.SetActive(false);
            }
            item.transform.localPosition = targetPos;
            ++iterator;
            MarkAsChangedRecursive(item);
        }
        itemsGraphicsHolderList[category].currentItem = 0;
    }
    private UIWidget SpriteFromObject(GameObject obj)
    {
        UIWidget sprite = obj.GetComponent<UIWidget>();
        if (sprite == null)
        {
            foreach (Transform child in obj.transform)
            {
                sprite = child.gameObject.GetComponent<UIWidget>();
                if (sprite)
                {
                    break;
                }
            }
        }
        return sprite;
    }
    /// <summary>
    /// Each step of a multi-page move is shortened by the square of the page count. With
    /// switchDuration 0.3, one page takes 0.3 s, while a 3-page move takes steps of 0.3/9 ≈ 0.033
    /// s, then 0.3/4 = 0.075 s, then a final 0.3 s as the recursion counts down.
    /// </summary>
    private float ComputeDuration(int pages)
    {
        if (pages > 1)
            pages = Mathf.RoundToInt(Mathf.Pow(pages, 2.0f));
        return switchDuration / (float)pages;
    }
    /// <summary>
    /// A shared signature lets each switch choose animated or instant placement once and then issue
    /// identical calls.
    /// </summary>
    delegate void Swipe(int category, int index, int alignment, bool deactivate, Vector3 point, int pages, float velocityMult = 1.0f);
    /// <summary>
    /// Activates the item and tweens it to point plus half its x scale times alignment (-1 left of
    /// the point, 0 centred, 1 right). A single-page move uses exponential ease-out and a
    /// multi-page step moves linearly; the trailing Call deactivates the item when asked and aborts
    /// the schedule.
    /// </summary>
    private void SwipeItem(int category, int index, int alignment, bool deactivate, Vector3 point, int pages = 1, float velocityMult = 1.0f)
    {
        GameObject itemGraphic = itemsGraphicsHolderList[category].itemsGraphics[index];
        
        Schedule schedule = new Schedule(new Call(() => 
            {
                MarkAsChangedRecursive(itemGraphic);
            }));
        
        itemGraphic.SetActive(true);
        Vector3 targetPos = point + new Vector3(itemGraphic.transform.localScale.x * 0.5f * alignment, 0, 0);
        
        var duration = ComputeDuration(pages);

        // velocityMult multiplies the time, so values above 1 slow the move down.
        MoveLocalTo moveTo = new MoveLocalTo(targetPos, duration*velocityMult, false);
        Call call = new Call(() => 
            {
                if (deactivate)
                    itemGraphic.SetActive(false);
                schedule.Abort();
            });
        ActionInterval action = null;
        if (pages == 1)
            action = new EaseExponentialOut(moveTo);
        else
            action = moveTo;
        Sequence sequence = new Sequence(
            action,
            call
            );
        sequence.Start(itemGraphic);
    }
    /// <summary>
    /// Computes the same target as SwipeItem but sets the position directly; pages and velocityMult
    /// are accepted only to match Swipe and are not read.
    /// </summary>
    private void SwipeItemImmediatelly(int category, int index, int alignment, bool deactivate, Vector3 point, int pages = 1, float velocityMult = 1.0f)
    {
        GameObject itemGraphic = itemsGraphicsHolderList[category].itemsGraphics[index];
        Vector3 targetPos = point + new Vector3(itemGraphic.transform.localScale.x * 0.5f * alignment, 0, 0);
        itemGraphic.SetActive(true);
        itemGraphic.transform.localPosition = targetPos;
        MarkAsChangedRecursive(itemGraphic);
        if (deactivate)
            itemGraphic.SetActive(false);
    }
    /// <summary>
    /// Moves the carousel one item toward higher indices. The previous item goes to pointLeftHidden
    /// and is deactivated, the current item goes left of pointLeftBorder, the next item goes to the
    /// centre, and the one after goes right of pointRightBorder.
    /// </summary>
    public bool SwitchToLeft(int category, int pages = 1, bool immediatelly = false, bool updateItem = false, bool ease = true)
    {
        // Clamps pages so the move cannot pass the last item: with 5 items and currentItem 3, a
        // request of 4 pages becomes 1.
        if (itemsGraphicsHolderList[category].currentItem + pages > itemsGraphicsHolderList[category].itemsGraphics.Count - 1)
        {
            pages = itemsGraphicsHolderList[category].itemsGraphics.Count - 1 - itemsGraphicsHolderList[category].currentItem;
        }
        int pagesFinal = pages;
        // The switch is refused, returning false, while the category is busy or already at its
        // last item.
        if(!itemsGraphicsHolderList[category].isSwitchInProgress && itemsGraphicsHolderList[category].currentItem >= 0 && itemsGraphicsHolderList[category].currentItem < itemsGraphicsHolderList[category].itemsGraphics.Count - 1)
        {
            Swipe swipe = null;
            if (immediatelly)
                swipe = SwipeItemImmediatelly;
            else
                swipe = SwipeItem;

            if (itemsGraphicsHolderList[category].currentItem - 1 >= 0)
            {
                swipe(category, //category
                    itemsGraphicsHolderList[category].currentItem - 1,  //index
                    0,             //alignment
                    true,          //deactivate
                    pointLeftHidden, //point
                    pages);      //pages

            }
            //CURRENT
            swipe(category, //category
            itemsGraphicsHolderList[category].currentItem,  //index
            -1,            //alignment
            false,         //deactivate
            pointLeftBorder, //point
            pages);      //pages

            //next
            if (itemsGraphicsHolderList[category].currentItem + 1 < itemsGraphicsHolderList[category].itemsGraphics.Count)
            {
                swipe(category, //category
                       itemsGraphicsHolderList[category].currentItem + 1,  //index
                       0,             //alignment
                       false,         //deactivate
                       pointCenter,    //point
                     pages);      //pages

                // The new centre item gets a weapon preview only on a final or single step with
                // updateItem set, so intermediate items of a jump get none.
                if (pagesFinal <= 1 && updateItem)
                    itemsGraphicsHolderList[category].itemsGraphics[itemsGraphicsHolderList[category].currentItem + 1].GetComponent<WeaponContainerScript>().CreateCurrentWeaponInThisContainer(1, WeaponPreviewType.Rotate, GlobalArmory.GlobalArmory.Layers.ArsenalCrate);
            }
            //far next
            if (itemsGraphicsHolderList[category].currentItem + 2 < itemsGraphicsHolderList[category].itemsGraphics.Count)
            {
                swipe(category, //category
                       itemsGraphicsHolderList[category].currentItem + 2,  //index
                       1,             //alignment
                       false,         //deactivate
                       pointRightBorder, //point
                       pages);      //pages
            }

            // In instant mode the index advances synchronously and the method recurses with one
            // page fewer, so an n-page jump repeats the placements n times.
            if (immediatelly)
            {
                itemsGraphicsHolderList[category].currentItem++;
                if (pages == 1)
                {
                }
                else
                {
                    SwitchToLeft(category, pagesFinal - 1, immediatelly, updateItem, ease);
                }
            }
            else
            {
                itemsGraphicsHolderList[category].isSwitchInProgress = true;
                float duration = ComputeDuration(pages);
                if (pages == 1)
                {
                    // For a single page the busy flag clears after the full duration, while the
                    // index advances earlier at a third of it (0.1 s with the default 0.3).
                    Delayed.Call(duration, () => 
                    {
                        itemsGraphicsHolderList[category].isSwitchInProgress = false;
                    });
                }
                else
                {
                    // After this step's shortened duration the index advances, the busy flag
                    // clears and the next step starts with one page fewer. onSwitchEnd therefore
                    // fires only at the final single-page step, and only when updateItem was
                    // passed.
                    Delayed.Call(duration, () =>
                    {
                        itemsGraphicsHolderList[category].currentItem++;
                        itemsGraphicsHolderList[category].isSwitchInProgress = false;
                        SwitchToLeft(category, pagesFinal - 1, immediatelly, updateItem);
                    });
                    
                }
                if (pages == 1)
                {
                    Delayed.Call(duration * 0.33f, () =>
                        {
                            itemsGraphicsHolderList[category].currentItem++;
                            if (updateItem)
                                onSwitchEnd();
                        });
                }
            }
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Uses currentCategory and returns true only when currentItem - pages &gt; 0: with currentItem
    /// 3, pages 2 gives true and pages 3 gives false.
    /// </summary>
    public bool SwitchRightAvailableAfter(int pages)
    {
        if (itemsGraphicsHolderList[currentCategory].currentItem - pages <= 0)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns true while currentItem + pages stays below the last index: with 6 items and
    /// currentItem 2, pages 2 gives true (4 &lt; 5) and pages 3 gives false.
    /// </summary>
    public bool SwitchLeftAvailableAfter(int pages)
    {
        if (itemsGraphicsHolderList[currentCategory].currentItem + pages < itemsGraphicsHolderList[currentCategory].itemsGraphics.Count - 1)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Mirrors SwitchToLeft toward lower indices. It adds velocityMult timing and camera-zoom
    /// control.
    /// </summary>
    public bool SwitchToRight(int category, int pages = 1, bool immediatelly = false, bool ease = true, float velocityMult = 1.0f)
    {
        // Zoom is turned off on every call and turned back on only by the animated single-page
        // path below.
        CameraMenuZoom.instance.CanZoom = false;
        // Clamps at the first item: with currentItem 2, a request of 5 pages becomes 2.
        if (itemsGraphicsHolderList[category].currentItem - pages < 0)
        {
            pages = itemsGraphicsHolderList[category].currentItem;
        }
        // At index 0 the clamp yields 0 pages, so the current preview is rebuilt, the guard below
        // fails, onSwitchImmediatelly is raised and the method returns false.
        if (pages == 0)
        {
            itemsGraphicsHolderList[category].itemsGraphics[itemsGraphicsHolderList[category].currentItem].GetComponent<WeaponContainerScript>().CreateCurrentWeaponInThisContainer(1, WeaponPreviewType.Rotate, GlobalArmory.GlobalArmory.Layers.ArsenalCrate);
        }
        int pagesFinal = pages;
        // The switch is refused while the category is busy or already at item 0.
        if (!itemsGraphicsHolderList[category].isSwitchInProgress && itemsGraphicsHolderList[category].currentItem > 0 && itemsGraphicsHolderList[category].currentItem < itemsGraphicsHolderList[category].itemsGraphics.Count)
        {
            Swipe swipe = null;
            if (immediatelly)
                swipe = SwipeItemImmediatelly;
            else
                swipe = SwipeItem;


            //far next
            if (itemsGraphicsHolderList[category].currentItem + 1 < itemsGraphicsHolderList[category].itemsGraphics.Count)
            {
                swipe(category, //category
                       itemsGraphicsHolderList[category].currentItem + 1,  //index
                       0,             //alignment
                       true,          //deactivate
                       pointRightHidden, //point
                       pages, velocityMult);      //pages

            }

            //CURRENT
            swipe(category, //category
                   itemsGraphicsHolderList[category].currentItem,  //index
                   1,             //alignment
                   false,         //deactivate
                   pointRightBorder, //point
                   pages, velocityMult);      //pages

            //next
            if (itemsGraphicsHolderList[category].currentItem - 1 >= 0)
            {
                swipe(category, //category
                    itemsGraphicsHolderList[category].currentItem - 1,  //index
                    0,             //alignment
                    false,         //deactivate
                    pointCenter,    //point
                  pages, velocityMult);      //pages
                // Unlike SwitchToLeft, the preview depends only on this being a one-page request,
                // with no updateItem flag.
                if (pagesFinal == 1)
                    itemsGraphicsHolderList[category].itemsGraphics[itemsGraphicsHolderList[category].currentItem - 1].GetComponent<WeaponContainerScript>().CreateCurrentWeaponInThisContainer(1, WeaponPreviewType.Rotate, GlobalArmory.GlobalArmory.Layers.ArsenalCrate);
            }
            //far next
            if (itemsGraphicsHolderList[category].currentItem - 2 >= 0)
            {
                swipe(category, //category
                    itemsGraphicsHolderList[category].currentItem - 2,  //index
                    -1,             //alignment
                    false,         //deactivate
                    pointLeftBorder, //point
                    pages, velocityMult);      //pages
            }

            // In instant mode the index drops now; a single step raises onSwitchImmediatelly,
            // while longer jumps recurse with one page fewer.
            if (immediatelly)
            {
                itemsGraphicsHolderList[category].currentItem--;
                if (pages == 1)
                {
                    onSwitchImmediatelly();
                }
                else
                {
                    SwitchToRight(category, pagesFinal - 1, immediatelly, ease);
                }
            }
            else
            {
                itemsGraphicsHolderList[category].isSwitchInProgress = true;
                float duration = ComputeDuration(pages);
                if (pages == 1)
                {
                    // switchDuration*velocityMult equals ComputeDuration(1)*velocityMult, so the
                    // flag clears when the tween ends.
                    Delayed.Call(switchDuration*velocityMult, () =>
                    {
                        itemsGraphicsHolderList[category].isSwitchInProgress = false;                        
                    });
                }
                else
                {
                    Delayed.Call(duration*velocityMult, () =>
                    {
                        itemsGraphicsHolderList[category].currentItem--;                        
                        itemsGraphicsHolderList[category].isSwitchInProgress = false;
                        SwitchToRight(category, pagesFinal - 1, immediatelly, true, velocityMult);
                    });
                }
                if (pages == 1)
                {
                    // The index drops at a third of the duration, and onSwitchEnd is raised
                    // unconditionally here.
                    Delayed.Call(switchDuration * velocityMult * 0.33f, () =>
                        {
                            itemsGraphicsHolderList[category].currentItem--;
                            onSwitchEnd();
                        });
                    CameraMenuZoom.instance.CanZoom = true;
                }
            }

            return true;
        }
        onSwitchImmediatelly();
        return false;
    }

    /// <summary>
    /// Only offset.x is used. It spins the current carousel item about the down axis by 0.2 degrees
    /// per unit, so 50 units turn it 10 degrees, and only when the item's first child has children.
    /// It returns false while busy.
    /// </summary>
    public bool MoveItemsFreely(Vector2 offset)
    {
        if (itemsGraphicsHolderList[currentCategory].isSwitchInProgress)
        {
            return false;
        }
        {   //CURRENT ITEM
            int i = itemsGraphicsHolderList[currentCategory].currentItem;
            GameObject item = itemsGraphicsHolderList[currentCategory].itemsGraphics[i].transform.GetChild(0).gameObject;
            if (item.transform.childCount != 0)
            {
                item.transform.parent.Rotate(Vector3.down, offset.x*0.2f);
            }
        }

        return true;
    }

    /// <summary>
    /// Eases the previous, current and next items back to the left border, centre and right border
    /// whenever they have drifted. It returns true whenever the holder is not busy, even if nothing
    /// moved.
    /// </summary>
    public bool RestoreOriginalPositions()
    {
        if (itemsGraphicsHolderList[currentCategory].isSwitchInProgress)
        {
            return false;
        }
        bool changed = false;
        int i = itemsGraphicsHolderList[currentCategory].currentItem - 1;
        if(i >= 0)
        {
            changed |= RestorePosition(i, -1, pointLeftBorder);
        }
        i = itemsGraphicsHolderList[currentCategory].currentItem;
            changed |= RestorePosition(i, 0, pointCenter);
        i = itemsGraphicsHolderList[currentCategory].currentItem + 1;
        if (i < itemsGraphicsHolderList[currentCategory].itemsGraphics.Count)
        {
            changed |= RestorePosition(i, 1, pointRightBorder);
        }

        if (changed)
        {
            // The holder is captured here so the callback clears the flag on this same holder even
            // if CurrentCategory changes during the 0.2 s wait.
            GameObjectsHolder restoredHolder = itemsGraphicsHolderList[currentCategory];
            restoredHolder.isSwitchInProgress = true;
            Delayed.Call(0.2f, () =>
                {
                    restoredHolder.isSwitchInProgress = false;
                });
        }
        return true;
    }

    /// <summary>
    /// Starts a 0.2 s exponential ease-out only when the item is away from its target; Unity's
    /// Vector3 equality tolerates tiny differences, so near-exact positions count as restored.
    /// </summary>
    private bool RestorePosition(int index, int alignment, Vector3 point)
    {
        GameObject item = itemsGraphicsHolderList[currentCategory].itemsGraphics[index];
        Vector3 targetPos = point + new Vector3(item.transform.localScale.x * 0.5f * alignment, 0, 0);
        if (item.transform.localPosition != targetPos)
        {
            MoveLocalTo moveTo = new MoveLocalTo(targetPos, 0.2f, true);
            EaseExponentialOut easeExpOut = new EaseExponentialOut(moveTo);
            easeExpOut.Start(item);
            return true;
        }
        return false;
    }

    public static void MarkAsChangedRecursive(GameObject obj)
    {
    }
}
