/*
 * Holds scene-wide UI references behind a static instance. Awake keeps the first instance and
 * caches the ArsenalWeaponController from _ArsenalPanel, which GetArsenalWeaponController
 * initialises before each return.
 */
using UnityEngine;
using UnityEngine.UI;
public class UUI : MonoBehaviour {
    public static UUI instance = null;//Global instance

    public GameObject _ArsenalPanel;
    private ArsenalWeaponController _ArsenalWeaponController;
    public Image Progressbar;
    public UIProgressBar NGUIProgressbar;
    public GameObject NGUIMainManu;
    public Text ConnectionError;

    private void Awake()
    {
        if (instance == null)
            instance = this;
        else
        {
            Debug.Log("secound instance error");
            enabled = false;
        }
        // This lookup also runs on a disabled duplicate, so _ArsenalPanel must be assigned on
        // every copy.
        _ArsenalWeaponController = _ArsenalPanel.GetComponent<ArsenalWeaponController>();
    }
    public ArsenalWeaponController GetArsenalWeaponController()
    {
        _ArsenalWeaponController.Init();
        return _ArsenalWeaponController;
    }
    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
