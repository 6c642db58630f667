/*
 * Loads weapon prefabs and skin textures from asset bundles and shows them in menu containers,
 * either as a live 3D model under a container's Weapon child or as a posed model that
 * WeaponToScreen turns into a screenshot. WeaponContainerScript decides whether a reload is needed
 * and calls InstantiateWeaponInThisContainer on the singleton loader. The loader then reuses an
 * existing screen texture, starts a single load that aborts all others, or appends the load to a
 * queue that StartCoroutinesFromList runs one at a time. _isLoadingFromBundle is the shared
 * handshake: LoadAssetFromBunde sets it, and the queue waits until the 3D branch, the failure
 * path, ScreenCreated or an abort clears it. objectFromBundle, weaponToPreview and skin are
 * overwritten by each load.
 */
using UnityEngine;
using System.Collections;
using AssetBundles;
using System;
using UnityEngine.UI;
using System.Collections.Generic;

public class GunPrefabLoaderToMenuScript : MonoBehaviour
{
    /// <summary>
    /// Holds the key of the weapon being loaded and is empty when idle; ExitFromArsenal compares it
    /// with the equipped weapons.
    /// </summary>
    public string CurrentLoadingWeapon
    {
        get { return currentLoadingWeapon; }
    }

    public bool IsLoadingQueue
    {
        get { return _isLoadingQueue; }
    }

    public bool IsLoadingFormBundle
    {
        get { return _isLoadingFromBundle; }
    }

    /// <summary>
    /// Set by the first Awake; later instances disable themselves, so every static access reaches
    /// the first one.
    /// </summary>
    public static GunPrefabLoaderToMenuScript instance = null;
    private GameObject objectFromBundle;
    private GameObject weaponToPreview;
    private Texture2D skin;

    public string currentLoadingWeapon = string.Empty;

    public GameObject ContainerForWeaponPrefab; // prefab kontenera posiadającego właściwości umożliwiające manipulację załadowaną bronią.
    public GameObject ContainerForWeaponScreen; //prefab bazowego obiektu przenoszącego nam wyrenderowaną w screenshocie bron. Prefab znajduje sie w "AssetBundles/AssetBundles/gunlayericonforload" -> "ContainerForWeaponScreen"

    public GameObject GunLoaderPrefab; // prefab animacji ładowania broni. Prefab znajduje się w "AssetBundles/AssetBundles/gunlayericonforload" -> "GunLoaderIcon"

    [SerializeField]
    GameObject _shadowPrefab; //prefab animacji ładowania broni

    [SerializeField] 
    UnityEngine.UI.Image _progressBarSlider; //obiekt paska wskazujacego postęp ładowania broni z Paczek Asetow.

    [SerializeField]
    GameObject _InternetConnetionError; //obiekt informujący o problemach z pobieraniem broni

    [SerializeField] 
    Transform _parentForWeaponToScreen; //miejsce do którego przypinamy wczytana bron, zeby zrobic screeshot

    /// <summary>
    /// Recomputed at the start of each load, depending on whether a progress bar could be found.
    /// </summary>
    private bool _haveProgressBar = false;
    private bool _isLoadingFromBundle = false; // czy bron jest w trakcie pobierania
   
    /// <summary>
    /// True while StartCoroutinesFromList is running; it stops ScreenCreated and the 3D branch from
    /// clearing currentLoadingWeapon between queued items.
    /// </summary>
    private bool _isLoadingQueue = false;
    /// <summary>
    /// The enumerators are kept so StopCoroutine can stop exactly the running queue runner, single
    /// load or queued load.
    /// </summary>
    private IEnumerator LoadCoroutine;
    private IEnumerator LoadSingleCoroutine;
    private IEnumerator LoadFromListCoroutine;

    /// <summary>
    /// Keeps the fraction reached in the prefab phase so that the texture phase can add its share
    /// on top of it.
    /// </summary>
    private float _progress;

    private WeaponContainerScript previousLoadingScript; // kontener któremu została nadana banderola "isBeeingLoaded" w celu wykluczenia go z pętli while

    /// <summary>
    /// Pending queued loads; the entry at index 0 is the one being run.
    /// </summary>
    private List<IEnumerator> CoroutinesList = new List<IEnumerator>();

    /// <summary>
    /// StartCoroutinesFromList always sets this to 0, so AbordAllDownloads stops the head of the
    /// queue.
    /// </summary>
    private int currentWorkingCoroutine = 0;

    /// <summary>
    /// When false, even a load whose prefab arrived goes down the failure and retry path.
    /// </summary>
    bool isDebugInternet = true;

    /// <summary>
    /// A second instance logs a message and disables itself but keeps its GameObject; instance
    /// still points at the first.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.Log("secound instance error");
            enabled = false;
        }
    }

    /// <summary>
    /// The A and B keys switch isDebugInternet on and off at runtime.
    /// </summary>
    void Update()
    {
        //debug internerta 
        if (Input.GetKeyDown(KeyCode.A))
        {
            isDebugInternet = true;
        }
        else if (Input.GetKeyDown(KeyCode.B))
        {
            isDebugInternet = false;
        }
    }


    /// <summary>
    /// Funkcja która jest wywołana po wygenerowaniu widocznej broni, w celu uwolnienia nieuzywanych Assetow.
    /// </summary>
    /// <param name="unloadSkin">Jeżeli jest true: z pamieci zostanie usuniete skorka ktora została wygenerowana w screen shoket</param>
    public void ScreenCreated(bool unloadSkin)
    {
        // The texture is unloaded only when the caller asks for it. If a SwitchNavigatorClass
        // instance exists, it is also kept when the current item's skin name matches the texture
        // name, so a texture still on screen stays in memory. Clearing _isLoadingFromBundle
        // afterwards is what lets a waiting queue runner move on after a screenshot.
        if (skin != null && unloadSkin)
        {
            if (SwitchNavigatorClass.instance != null)
            {
                if (SwitchNavigatorClass.instance.CurrentItemGraphic.GetComponent<WeaponContainerScript>()._skin.inGameMaterialName != skin.name)
                {
                    Resources.UnloadAsset(skin);
                }
            }
            else
            {
                Resources.UnloadAsset(skin);
            }
        }
        _isLoadingFromBundle = false;

        if (!_isLoadingQueue)
        {
            currentLoadingWeapon = string.Empty;
        }
    }

    /// <summary>
    /// Funkcja niszcząca fizyczna bron w "destParent" i przygotowująca do zamienienia broni na wyrenderowany screen shocka.
    /// Funkcja jest wywoływana tylko wtedy gdy Bron jest wyświetlona jako 3D w centro ekrandu, a screenshock jest aktywny tylko w oknach rodziców(WeaponItemRoot).
    /// <param name="destParent">Kontener posiadający fizyczny model broni</param>
    /// </summary>
    public void DestroyWeaponHere(GameObject destParent)
    {
        // Only the first WeaponContainerScript found under destParent is told to destroy its
        // model; if none is found, nothing happens.
        WeaponContainerScript container = destParent.GetComponentInChildren<WeaponContainerScript>();
        if (container != null)
        {
            container.DestroyWeaponInThisContainer();
        }
    }

    /// <summary>
    /// Funkcja inicjująca instancje prefabu który posiada wszystkie wymagane komponenty umożliwiające renderowanie wybranej broni oraz poddanie jej wymaganym edycją
    /// </summary>
    /// <param name="destParent">obiekt do którego podpinamy kontener z bronią</param>
    /// <param name="displayedWeaponKey">Broń która ma być załadowana</param>
    /// <param name="size">jaką wielkość broni chcemy wyświetlić</param>
    /// <param name="previewType">sposób w jaki chcemy wyświetlić bron</param>
    /// <param name="skin">skórka którą chcemy załadować</param>
    /// <param name="textureDepth">głębokość w jakiej obiekt ma zostac wyświetlony w prespektywie kamery NGUI</param>
    public void CreateWeaponContainerHere(GameObject destParent, WeaponItem displayedWeaponKey, float size = 1.3f, WeaponPreviewType previewType = WeaponPreviewType.UseCurrentUiTexture, WeaponSkin skin = null, int textureDepth = 13)
    {
        // An existing container under destParent is reused and only given the new weapon and skin.
        // Otherwise a new ContainerForWeaponPrefab instance is parented there with unit scale at
        // the origin before its load starts.
        WeaponContainerScript container = destParent.GetComponentInChildren<WeaponContainerScript>();
        if (container == null)
        {
            GameObject weaponContainer = Instantiate(ContainerForWeaponPrefab);

            weaponContainer.transform.SetParent(destParent.transform);
            weaponContainer.transform.localScale = Vector3.one;
            weaponContainer.transform.localPosition = new Vector3(0, 0, 0);
            weaponContainer.GetComponent<WeaponContainerScript>().SetKeyForEmptyWeaponContainer(displayedWeaponKey,skin);
            weaponContainer.GetComponent<WeaponContainerScript>().CreateCurrentWeaponInThisContainer(size, previewType, textureDepth);

            // if the MenuItem preview is not rotatable, the shadow shouldn't be shown (hide it if this is the Case)
            if ((previewType & WeaponPreviewType.Rotate) != WeaponPreviewType.Rotate)
            {
                weaponContainer.transform.FindChild("ShadowParent").gameObject.SetActive(false);
            }
        }
        else
        {
            container.SetKeyForEmptyWeaponContainer(displayedWeaponKey, skin);
            container.CreateCurrentWeaponInThisContainer(size, previewType, textureDepth);

        }
    }

    /// <summary>
    /// Assigns the named layer to obj and, through recursion, to every descendant, so all meshes of
    /// the model end up on the same layer.
    /// </summary>
    private void SetLayerRecursively(GameObject obj,string newLayer)
    {
        obj.layer = LayerMask.NameToLayer(newLayer);

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }




    /// <summary>
    /// Funkcja, która przerywa pobieranie broni
    /// </summary>
    private void AbordAllDownloads()
    {
        // The queue runner is stopped only while a bundle load is in progress. Then the running
        // head of the queue is stopped, all pending entries are dropped, and any single load is
        // stopped. The progress bar goes back to UUI and the loading flag is cleared, so the next
        // load starts from an idle state; currentLoadingWeapon is left as it was.
        if (_isLoadingFromBundle && LoadFromListCoroutine != null)
        {
            StopCoroutine(LoadFromListCoroutine);
            LoadFromListCoroutine = null;
            _isLoadingQueue = false;
        }


        if (CoroutinesList.Count > 0)
        {
            if (CoroutinesList[currentWorkingCoroutine] != null)
            {
                StopCoroutine(CoroutinesList[currentWorkingCoroutine]);
            }
            CoroutinesList.Clear();
        }


        if (LoadSingleCoroutine != null)
        {
            StopCoroutine(LoadSingleCoroutine);
            LoadSingleCoroutine = null;
        }
        ReturnProgressBar();
        _isLoadingFromBundle = false;


    }

    /// <summary>
    /// Moves the progress bar back under UUI and hides it.
    /// </summary>
    private void ReturnProgressBar()
    {
        // Acts only when the last load found a progress bar. Reparenting it under UUI detaches it
        // from the weapon container it was moved into during the load.
        if (_haveProgressBar && _progressBarSlider != null && UUI.instance != null)
        {
            _progressBarSlider.transform.SetParent(UUI.instance.transform);
            _progressBarSlider.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Główna funkcja wczytująca broń kontenera. 
    /// </summary>
    /// <param name="gunName">Nazwa sztuki broni w "weaponName"</param>
    /// <param name="skin">Nazwa skórki w "materialInGameName"</param>
    /// <param name="parentScript">Kontener wczytywanej broni</param>
    /// <param name="size">Wenętrzny poziom rozmiaru wczytywanej broni</param>
    /// <param name="previewType">Przeznaczenie wczytywanego obiektu czy ma być wyświetlany jako screenshock czy 3D</param>
    /// <param name="textureDepth">Głebokość wczytywanego obiektu w NGUI</param>
    public void InstantiateWeaponInThisContainer(string gunName, string skin, WeaponContainerScript parentScript, float size,WeaponPreviewType previewType,int textureDepth)
    {
            // When the preview may reuse a UI texture and WeaponToScreen already has one for this
            // gun and skin, no bundle load happens. The container is marked as having its screen
            // and its loading icon is destroyed. Unless the call is queued, all running downloads
            // are aborted.
            if ((previewType & WeaponPreviewType.UseCurrentUiTexture) == WeaponPreviewType.UseCurrentUiTexture && 
            WeaponToScreen.instance.SetScreenToUiTextureIfExist(parentScript.transform.FindChild("Weapon"), gunName, skin, size, previewType, textureDepth))
            {
                parentScript.IsScreenCreated = true;

                if ((previewType & (WeaponPreviewType.AddToList)) != (WeaponPreviewType.AddToList))
                {
                    AbordAllDownloads();
                }


                if (parentScript.GunLoaderPrefab != null)
                {
                    Destroy(parentScript.GunLoaderPrefab);
                }
                
            }
            else
            {
                // The loading icon and one GunLoaderPrefab instance are added only when the
                // container has none yet. The instance is scaled by size * 0.7, so size 1.3 gives
                // 0.91 times its prefab scale.
                if ((previewType & WeaponPreviewType.UseCurrentUiTexture) == WeaponPreviewType.UseCurrentUiTexture && parentScript.GunLoaderPrefab == null)
                {
                    WeaponToScreen.instance.SetLoadingIcon(parentScript.transform.FindChild("Weapon"), skin, size, (WeaponPreviewType.UseCurrentUiTexture & previewType)== WeaponPreviewType.UseCurrentUiTexture);
                    GameObject shadowPrefab = Instantiate(GunLoaderPrefab, parentScript.transform);
                    parentScript.GunLoaderPrefab = shadowPrefab;

                    shadowPrefab.transform.localScale *= size*0.7f;
                }

                // A queued request first cancels any running single load and is then appended. The
                // runner is restarted only when no bundle load is active; otherwise the running
                // StartCoroutinesFromList reaches the new entry after the current one.
                if ((previewType & (WeaponPreviewType.AddToList)) == (WeaponPreviewType.AddToList))
                {
                    if (LoadSingleCoroutine != null)
                    {
                        StopCoroutine(LoadSingleCoroutine);
                        LoadSingleCoroutine = null;
                        ReturnProgressBar();
                        _isLoadingFromBundle = false;
                    }


                    // The names are derived from the gun key. For ssg08 the bundle is weapon_ssg08
                    // (lower-cased later), the prefab is ssg08_model, and the mesh child looked up
                    // later is ssg08_mesh.
                    LoadCoroutine = LoadAssetFromBunde("weapon_" + gunName, gunName + "_model", skin, gunName, parentScript, size, previewType, textureDepth);
                    CoroutinesList.Add(LoadCoroutine);
                    if (!_isLoadingFromBundle)
                    {
                        if (LoadFromListCoroutine != null)
                        {
                            StopCoroutine(LoadFromListCoroutine);
                        }

                        LoadFromListCoroutine = StartCoroutinesFromList();
                        StartCoroutine(LoadFromListCoroutine);

                    }
                    
                }
                else
                {
                    // A non-queued request takes precedence: every queued and single load is
                    // stopped before this one starts.
                    AbordAllDownloads();
                    LoadSingleCoroutine = LoadAssetFromBunde("weapon_" + gunName, gunName + "_model", skin, gunName, parentScript, size,previewType, textureDepth);
                    StartCoroutine(LoadSingleCoroutine);
                }

            
            }

    }
    /// <summary>
    /// Runs queued loads one after another. The i-- keeps the for loop alive while entries remain:
    /// with one entry, i goes from 0 to -1 and back to 0, so the body repeats; with an empty list,
    /// i becomes 1 and the loop ends. LoadAssetFromBunde sets _isLoadingFromBundle before its first
    /// yield, so the wait does not end at once. The entry is removed only after the flag is
    /// cleared, so a load that never clears it holds up the queue.
    /// </summary>
    private IEnumerator StartCoroutinesFromList()
    {
        _isLoadingQueue = true;


        for (int i = 0; i < 1; i++)
        {


            if (CoroutinesList.Count > 0)
            {
                currentWorkingCoroutine = 0;
                StartCoroutine(CoroutinesList[currentWorkingCoroutine]);
                i--;
                while (_isLoadingFromBundle)
                {
                    yield return null;

                }

                CoroutinesList.RemoveAt(currentWorkingCoroutine);
            }
        }
        // Once the list is empty, the queue is idle and no weapon is reported as loading.
        _isLoadingQueue = false;
        currentLoadingWeapon = string.Empty;
    }

    /// <summary>
    /// Starts an asynchronous skin swap for a container; the bundle name is built the same way as
    /// for models, weapon_ plus the item key.
    /// </summary>
    public void LoadSkinFormBundle(WeaponContainerScript weapon,WeaponItem gunName, string skin)
    {
        StartCoroutine(LoadTextureFormBundle(weapon,"weapon_" + gunName.itemKey, skin));
    }

    /// <summary>
    /// An empty or null skinName leaves the container unchanged, and a null operation is only
    /// logged. The texture is applied through SetSkin with equipNow true, which needs the
    /// container's mesh renderer to have been recorded; LoadSkinFromBundle checks this before
    /// calling.
    /// </summary>
    private IEnumerator LoadTextureFormBundle(WeaponContainerScript weapon, string bundleName, string skinName)
    {
        AssetBundles.AssetBundleLoadAssetOperation loadAssetOp = AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), skinName, typeof(Texture2D));

        if (!string.IsNullOrEmpty(skinName))
        {
            loadAssetOp = AssetBundleManager.LoadAssetAsync(bundleName.ToLower(), skinName, typeof(Texture2D));

            if (loadAssetOp == null)
            {
                DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + skinName + "\" Texture is inside it.", LogTags.defaultTag);
            }
            else
            {
                while (!loadAssetOp.IsDone())
                {
                    yield return null;
                }

                // The texture also goes into the shared skin field, where a later ScreenCreated
                // may unload it.
                skin = loadAssetOp.GetAsset<Texture2D>();
                WeaponContainerScript container = weapon;
                container.SetSkin(skin, skinName, true);
            }
        }

        
    }


    /// <summary>
    /// INTERNAL: Funkcja odpowiedzialna za ładowanie danego Assetu z danego bundla. Używać „InstantiateWeaponInThisContainer”
    /// </summary>
    /// <param name="bundleName">Nazwa paczki z broniami</param>
    /// <param name="prefabName">Nazwa prefabu broni</param>
    /// <param name="skinName">Nazwa skinu lub tekstury broni</param>
    /// <param name="gunName">Nazwa broni z tablicy System.equipment</param>
    /// <param name="containerScript">Kontener</param>
    /// <param name="size">Jak duza ma być wczytana broń</param>
    /// <param name="previewType">Przeznaczenie wczytywanego obiektu czy ma być wyświetlany jako screenshock czy 3D</param>
    /// <param name="textureDepth">Głebokość wczytanej broni w NGUI</param>

    IEnumerator LoadAssetFromBunde(string bundleName, string prefabName, string skinName, string gunName, WeaponContainerScript containerScript,float size,WeaponPreviewType previewType, int textureDepth)
    {

        // The flag must be set before the first yield; the queue runner checks it right after
        // starting this coroutine.
        currentLoadingWeapon = gunName;
        Transform container = containerScript.transform;
        _isLoadingFromBundle = true;


        // The progress bar and the connection error object are taken from UUI only when they are
        // not already assigned. Without a UUI instance this load has no progress bar.
        if(UUI.instance != null)
        {
            if(_progressBarSlider == null)
            _progressBarSlider = UUI.instance.Progressbar;

            if (_InternetConnetionError == null)
                _InternetConnetionError = UUI.instance.ConnectionError.gameObject;

            if (_progressBarSlider != null)
            { _haveProgressBar = true;}
            else
            { _haveProgressBar = false;}

           

        }
        else
        {
            _haveProgressBar = false;
        }

        


        // Only rotating previews show the bar. It is moved onto the container at its origin with
        // unit scale, and the connection error is hidden.
        if ((previewType & WeaponPreviewType.Rotate) == WeaponPreviewType.Rotate && _haveProgressBar)
        {
            _progressBarSlider.fillAmount = 0.0f;
            _progressBarSlider.gameObject.SetActive(true);

            _InternetConnetionError.SetActive(false);

            _progressBarSlider.transform.SetParent(container);
            _progressBarSlider.transform.localPosition = Vector3.zero;
            _progressBarSlider.transform.localScale = Vector3.one;
            _progressBarSlider.transform.rotation = Quaternion.identity;
        }


        AssetBundles.AssetBundleLoadAssetOperation loadAssetOp = AssetBundleManager.LoadAssetAsync( bundleName.ToLower(), prefabName,  typeof(GameObject));

        if (loadAssetOp == null)
        {
            DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + prefabName + "\" prefab is inside it.", LogTags.defaultTag);
        }
        else
        {
            while (!loadAssetOp.IsDone())
            {

                // The prefab phase fills at most 90% of the bar, so a reported progress of 0.5
                // shows 0.45. The texture phase then adds 10% of its own progress to that value,
                // for example 0.45 + 0.5 * 0.1 = 0.5.
                _progress = Mathf.Abs(AssetBundleManager.CheckProgress())*0.9f;

                if (_haveProgressBar)
                {
                    _progressBarSlider.fillAmount = _progress;
                }
                

                // The bar is updated every 0.1 seconds instead of every frame.
                yield return new WaitForSeconds(0.1f);
            }
            objectFromBundle = loadAssetOp.GetAsset<GameObject>();
        }

         if (!string.IsNullOrEmpty(skinName))
        {
            loadAssetOp = AssetBundleManager.LoadAssetAsync( bundleName.ToLower(), skinName, typeof(Texture2D));

            if (loadAssetOp == null)
            {
                DDebug.LogError("Problem loading \"" + bundleName + "\" bundle. Make sure bundle of this name is added and \"" + skinName + "\" Texture is inside it.", LogTags.defaultTag);
            }
            else
            {
                while (!loadAssetOp.IsDone())
                {
                    if (_haveProgressBar)
                    {
                        _progressBarSlider.fillAmount = Mathf.Abs(AssetBundleManager.CheckProgress()) * 0.1f + _progress;
                    }
                    yield return new WaitForSeconds(0.1f);
                }

                skin = loadAssetOp.GetAsset<Texture2D>();
            }
        }

         // The bar is handed back to UUI before the model is placed, whether or not the loads
         // succeeded.
         if (_haveProgressBar)
         {
             _progressBarSlider.transform.SetParent(UUI.instance.transform);
         
             _progressBarSlider.gameObject.SetActive(false);
         }

        // A missing prefab, or isDebugInternet switched off, sends execution to the failure branch
        // at the end.
        if (objectFromBundle != null && isDebugInternet)
        {
            SkinnedMeshRenderer mesh = null;

            weaponToPreview = Instantiate(objectFromBundle);

            

            // The prefab must have a direct child named gunName + _mesh with a
            // SkinnedMeshRenderer; its bounds drive every size calculation below.
            mesh = weaponToPreview.transform.FindChild(gunName + "_mesh").GetComponent<SkinnedMeshRenderer>();

            // With no skin texture, the default material of the prefab is kept.
            if (skin != null)
            {
                // A new Mobile/Diffuse material carries the skin. Only rotating previews hand the
                // mesh and texture to the container, and only after that can LoadSkinFromBundle
                // swap skins on it.
                Material mat = new Material(Shader.Find("Mobile/Diffuse"));

                mat.mainTexture = skin;

                if((previewType & WeaponPreviewType.Rotate) == WeaponPreviewType.Rotate)
                container.GetComponent<WeaponContainerScript>().SetMeshAndMainSkin(mesh, skin, skinName);

                
                mesh.material = mat;
            }



            // In the 3D branch the model stays live under the container's Weapon object and
            // replaces its first child.
            if ((previewType & WeaponPreviewType.Render3D) == WeaponPreviewType.Render3D)
            {
                Transform displayParent = container.FindChild("Weapon");
                if (displayParent != null)
                {

                    SetLayerRecursively(weaponToPreview, "NGUI 3D UI");

                   
                    if (displayParent.childCount != 0)
                    {
                        Destroy(displayParent.GetChild(0).gameObject);
                    }
                    weaponToPreview.transform.SetParent(displayParent);

                    if ((previewType & WeaponPreviewType.Rotate) == WeaponPreviewType.Rotate)
                    {

                        // The rotation target is the Weapon object's parent, forced because the
                        // controller would otherwise check for a model under Weapon. Pistols use a
                        // fixed width of 0.25, which ResizeWeapon turns into 0.4 / 0.25 = 1.6,
                        // clamped to 1.5. Other categories use the mesh's largest half-extent.
                        WeaponRotatingController.instance.SetObjectToRotate(displayParent.parent, true);


                        if (containerScript._weapon.category == GearItem.GearItemCategory.PISTOL)
                        {
                            ResizeWeaponAndShadow(0.25f,displayParent.parent.FindChild("ShadowParent").gameObject);
                        }
                        else
                        {
                            ResizeWeaponAndShadow(GetMaxValueFormMeshBound(mesh),displayParent.parent.FindChild("ShadowParent").gameObject);
                        }
                    }
                    else
                    {
                        ResizeWeapon(GetMaxValueFormMeshBound(mesh));
                    }




                    // The pose is reset after parenting, so it does not depend on the prefab's own
                    // transform: identity, then 95 degrees about left and 90 about up. The scale
                    // is multiplied by size after any resize.
                    weaponToPreview.transform.localPosition = Vector3.zero;
                    weaponToPreview.transform.rotation = Quaternion.identity;
                    weaponToPreview.transform.Rotate(Vector3.left, 95);
                    weaponToPreview.transform.Rotate(Vector3.up, 90);
                    weaponToPreview.transform.localScale *= size;

                }

                // This branch ends the loading state itself, which releases the queue runner;
                // currentLoadingWeapon stays set while a queue is running.
                _isLoadingFromBundle = false;               
                if (!_isLoadingQueue)
                {
                    currentLoadingWeapon = string.Empty;
                }
            }
            else
            {
                
                // tymczasowe rozwiązanie, zeby nie moc wczytap bron wielokotrnie
                if (containerScript.GunLoaderPrefab != null)
                {
                    Destroy(containerScript.GunLoaderPrefab);
                }

                // In the screenshot branch the model goes on the Knife layer under
                // _parentForWeaponToScreen, replacing every earlier child. Destroy takes effect at
                // the end of the frame, so childCount stays the same during the loop and each
                // child is reached. _isLoadingFromBundle stays set here; ScreenCreated clears it.
                SetLayerRecursively(weaponToPreview, "Knife");

                if (_parentForWeaponToScreen.childCount != 0)
                {
                    for (int i = 0; i < _parentForWeaponToScreen.childCount; i++)
                    {
                        Destroy(_parentForWeaponToScreen.GetChild(i).gameObject);
                    }
                }

               

                weaponToPreview.transform.SetParent(_parentForWeaponToScreen);



                // Poniżej wszystko co dotyczy screenshocka.

                float weaponSize = GetMaxValueFormMeshBound(mesh);
                // These are added to the base 90 degree turns below, giving 95 degrees about left
                // and 110 about up.
                int offsetRotX = 5;
                int offsetRotY = 20;

                int offsetPositionY = 0;
                int offsetPositionX = 0;

                

                // Pistols get a fixed width of 0.2, scaled by 1.5, and no offset. Every other
                // category is fitted by FitWeaponToScreen and starts at X 35, Y 25.
                switch (containerScript._weapon.category)
                {
                    case GearItem.GearItemCategory.PISTOL:
                         ResizeWeapon(0.2f);

                        break;

                    default:
                        FitWeaponToScreen(weaponSize);
                        offsetPositionY += 25;
                        offsetPositionX += 35;

                        break;
                }

                // A clamped screen moves the model by -150 in Y (the default category ends at Y
                // -125) and skips the sniper and heavy rifle adjustments. Unclamped, a sniper
                // rifle ends at X 90, Y 65, ssg08 at X 60, Y 25, and a heavy rifle at X 45, Y 25.
                if((previewType & WeaponPreviewType.ClampedScreen) == WeaponPreviewType.ClampedScreen){
                    offsetPositionY -= 150;
                }
                else if (containerScript._weapon.category == GearItem.GearItemCategory.SNIPER_RIFLE)
                {
                    offsetPositionY += 40;
                    offsetPositionX += 55;
                    

                    // ze względu na dźwignie sztucera Special Joe trzeba go celowo przesunac w lewo
                    if (gunName == "ssg08")
                    {
                        offsetPositionY -= 40;
                        offsetPositionX -= 30;
                    }

                    

                 }
                 else if (containerScript._weapon.category == GearItem.GearItemCategory.HEAVY_RIFLE)
                 {
                    offsetPositionX += 10;
                 }

                 


                 // X is negated and Y is applied on the local z axis, so an unclamped ssg08 sits
                 // at (-60, 0, 25).
                 weaponToPreview.transform.localPosition = new Vector3(-offsetPositionX, 0, offsetPositionY);



                 weaponToPreview.transform.rotation = Quaternion.identity;
                 weaponToPreview.transform.Rotate(Vector3.left, 90 + offsetRotX);
                 weaponToPreview.transform.Rotate(Vector3.up, 90 + offsetRotY);
               

                // The screenshot is rendered into the container's Weapon object. This class
                // removes the posed model only at the start of the next screenshot load.
                StartCoroutine(WeaponToScreen.instance.TakeScreenshot(container.FindChild("Weapon"), gunName, skinName, size, previewType, textureDepth));
            }


           


           
            // Set once the model exists; in the screenshot branch that is before the screenshot
            // coroutine has finished.
            containerScript.WeaponSuccesfullyLoaded = true;


        }
        else
        {
            // On failure the download is cancelled, and 3D containers show the connection error
            // for a second. The same gun and skin are then requested again as a queued load. The
            // flag is cleared first, so that request finds no active load and starts the queue
            // runner again.
            AssetBundleManager.CancelDownload();

            if (_InternetConnetionError != null && (previewType & WeaponPreviewType.Render3D) == WeaponPreviewType.Render3D)
            {
                _InternetConnetionError.transform.SetParent(container);
                _InternetConnetionError.transform.localPosition = Vector3.zero;
                _InternetConnetionError.SetActive(true);
            }

            yield return new WaitForSeconds(1.0f);
            _isLoadingFromBundle = false;
           
            if (containerScript != null)
            {
                InstantiateWeaponInThisContainer(gunName, skinName, containerScript, size, previewType | WeaponPreviewType.AddToList, textureDepth);

            }
            

        }

        

    }

    /// <summary>
    /// Widths below 0.4 are scaled by 0.4 / width, clamped to 1 to 1.5, so 0.2 gives 1.5. Larger
    /// widths use 0.5 / width, clamped to 0.4 to 1.1, so 1.0 gives 0.5 and 0.45 gives 1.1. The
    /// factor multiplies the current scale of weaponToPreview.
    /// </summary>
    void FitWeaponToScreen(float width)
    {
        if (width < 0.4f)
        {
            float widthToInt = Mathf.Clamp(0.4f / width, 1, 1.5f);
            weaponToPreview.transform.localScale *= widthToInt;
        }
        else
        {
            float widthToInt = Mathf.Clamp(0.5f / width, 0.4f, 1.1f);
            weaponToPreview.transform.localScale *= widthToInt;
        }
    }



    /// <summary>
    /// Only enlarges. Widths below 0.4 use the same 1 to 1.5 factor and return it; wider meshes
    /// stay unchanged and return 1. A width of 0 gives an infinite ratio, which the clamp turns
    /// into 1.5.
    /// </summary>
    float ResizeWeapon(float width)
    {
        if (width < 0.4f)
        {
            float widthToInt = Mathf.Clamp(0.4f / width, 1, 1.5f);
            weaponToPreview.transform.localScale *= widthToInt;
            return widthToInt;
        }
        else
        {
            return 1;
        }  
    }

    /// <summary>
    /// Activates the shadow and sets only its x scale to the width clamped to 0.3 to 2, times 4,
    /// times the weapon's enlargement factor. A pistol's 0.25 gives 0.3 * 4 * 1.5 = 1.8.
    /// </summary>
    void ResizeWeaponAndShadow(float width,GameObject target)
    {
        target.SetActive(true);
        Vector3 targetScale = target.transform.localScale;
        float widthToInt = ResizeWeapon(width);
        width = Mathf.Clamp(width, 0.3f, 2);
        targetScale.x = width * 4 * widthToInt;

        target.transform.localScale = targetScale;

    }

    /// <summary>
    /// Returns the largest half-extent of the mesh's local bounds, or 0 if none is positive.
    /// </summary>
    float GetMaxValueFormMeshBound(SkinnedMeshRenderer mesh)
    {
        float fromMax = 0;
        if (mesh.localBounds.extents.x > fromMax)
        {
            fromMax = mesh.localBounds.extents.x;
        }

        if (mesh.localBounds.extents.y > fromMax)
        {
            fromMax = mesh.localBounds.extents.y;
        }

        if (mesh.localBounds.extents.z > fromMax)
        {
            fromMax = mesh.localBounds.extents.z;
        }

        return fromMax;

    }

    /// <summary>
    /// Leaving the arsenal stops loads only when the weapon being loaded is neither the equipped
    /// primary nor the equipped secondary, so loads of equipped weapons keep running.
    /// </summary>
    public void ExitFromArsenal()
    {
        if (EquipmentManager.Instance.GetPrimaryWeapon().itemKey != currentLoadingWeapon && EquipmentManager.Instance.GetSecondaryWeapon().itemKey != currentLoadingWeapon)
        {
            AbordAllDownloads();
            _isLoadingFromBundle = false;

            AssetBundleManager.CancelDownload();
        }
    }

   

}

/// <summary>
/// Holds the state of one container: the weapon and skin it should show, the keys it last
/// requested, whether a screen texture or live model exists, and the renderer used for skin swaps.
/// CreateCurrentWeaponInThisContainer compares this state to decide whether to ask the loader for a
/// new load.
/// </summary>
public class WeaponContainerScript : MonoBehaviour
{
    public WeaponItem _weapon;
    public WeaponSkin _skin;


    /// <summary>
    /// These keys record what the last load was asked for, not what finished loading.
    /// </summary>
    private string _currentWeaponkey;
    public string _currentSkinkey;


    private bool wasSetUp = false;

    private GameObject weaponParent;

    private UIProgressBar ProgressBar;
    private SkinnedMeshRenderer _MeshRenderer;
    private Texture2D _MainSkin;
    public Texture2D _CurrentSkin;

    private bool weaponLoadFinished = false;
    private ArsenalWeaponController weaponController = null;

    public UITexture CurrentParentUiTexture = null;
    public UITexture ScreenContainer = null;
    public bool IsScreenCreated = false;


    public GameObject GunLoaderPrefab = null;

    public bool WeaponSuccesfullyLoaded = false;
    /// <summary>
    /// When set, the next CreateCurrentWeaponInThisContainer reloads whatever children remain under
    /// Weapon.
    /// </summary>
    private bool WeaponWasDestroyed = false;

    void Awake()
    {
        // Requires a child named Weapon; the model or screen is placed there.
        weaponParent = transform.FindChild("Weapon").gameObject;
    }


    /// <summary>
    /// When no skin is given, the weapon's first available skin is used, so the weapon must have at
    /// least one.
    /// </summary>
    public void SetKeyForEmptyWeaponContainer(WeaponItem weapon, WeaponSkin skin = null)
    {
        _weapon = weapon;
        if (skin == null)
        {
            _skin = _weapon.availableSkins[0];
        }
        else
        {
            _skin = skin;
        }

    }


    /// <summary>
    /// The loader calls this only for rotating previews that have a skin. Recording the renderer is
    /// what lets SetSkin and LoadSkinFromBundle work later. An ArsenalWeaponController in the
    /// parents, if there is one, is told that the load finished.
    /// </summary>
    public void SetMeshAndMainSkin(SkinnedMeshRenderer mesh, Texture2D tex, string skinName)
    {
        _MeshRenderer = mesh;
        _MainSkin = tex;
        weaponLoadFinished = true;
        weaponController = this.transform.GetComponentInParent<ArsenalWeaponController>();
        if (null != weaponController)
        {
            weaponController.WeaponLoadedWasFinished(_weapon.category);
        }
    }


    /// <summary>
    /// Does nothing unless equipNow is true; otherwise it puts the texture on the renderer's
    /// material and remembers it as the current skin.
    /// </summary>
    public void SetSkin(Texture2D tex, string skinName, bool equipNow)
    {

        // ustawia zaladowana recznie skorke
        if (equipNow)
        {
            _MeshRenderer.material.mainTexture = tex;
            _CurrentSkin = tex;
        }
    }

    /// <summary>
    /// Skin swaps are ignored until a rotating preview has recorded its mesh renderer.
    /// </summary>
    public void LoadSkinFromBundle(string skinInGameName)
    {
        if (_MeshRenderer != null)
        {
            GunPrefabLoaderToMenuScript.instance.LoadSkinFormBundle(this, _weapon, skinInGameName);
        }
    }

    /// <summary>
    /// Funkcja niszcząca instany zaimportowanej broni
    /// </summary>
    public void DestroyWeaponInThisContainer()
    {
        // Clears both UI textures and destroys only the first child of Weapon. The flag forces the
        // next CreateCurrentWeaponInThisContainer to reload.
        WeaponWasDestroyed = true;
        if (CurrentParentUiTexture != null)
        {
            CurrentParentUiTexture.mainTexture = null;
        }

        if (ScreenContainer != null)
        {
            ScreenContainer.mainTexture = null;
        }

        if (weaponParent.transform.childCount != 0)
        {
            Destroy(weaponParent.transform.GetChild(0).gameObject);
        }
    }
    /// <summary>
    /// Funkcja wczytujaca bron z databaza asetow
    /// </summary>
    /// <param name="size">Jak duza ma byc wczytana bron</param>
    /// <param name="previewType">Do czego uzyjemy wczytana bron -> ekran, 3D, przesuwana?</param>
    /// <param name="textureDepth">Jak daleko wczytana bron ma byc oddalona w NGUI</param>
    public void CreateCurrentWeaponInThisContainer(float size = 1, WeaponPreviewType previewType = WeaponPreviewType.Rotate, int textureDepth = 13)
    {
        // Zoom is reset on every call, even when nothing is reloaded.
        if(CameraMenuZoom.instance != null)
        {
            CameraMenuZoom.instance.ResetZoom();
        }

        if (weaponParent == null)
        {
            weaponParent = transform.FindChild("Weapon").gameObject;
        }
        bool renderAsModel = (previewType & WeaponPreviewType.Render3D) == WeaponPreviewType.Render3D;

        // A load is requested when a 3D preview has no model yet or the model was destroyed. The
        // keys are stored before the request, so a repeated call with the same keys does not load
        // again.
        if ((weaponParent.transform.childCount == 0 && renderAsModel) || WeaponWasDestroyed)
        {
            if (_weapon != null && _skin != null)
            {
                WeaponSuccesfullyLoaded = false;
                WeaponWasDestroyed = false;
                _currentWeaponkey = _weapon.itemKey;
                _currentSkinkey = _skin.inGameMaterialName;
                GunPrefabLoaderToMenuScript.instance.InstantiateWeaponInThisContainer(_currentWeaponkey, _currentSkinkey, this, size,previewType,textureDepth);
            }
            else
                Debug.LogError("Weapon not set ");
        }
        else
        {
            //nica se nie zmienilo, rowniez jest tekstura
            if (_weapon.itemKey == _currentWeaponkey && _currentSkinkey == _skin.inGameMaterialName && (renderAsModel || (!renderAsModel && IsScreenCreated)))
            {
                //brak zmiany rotacji, fizycznego obiektu 3d i chce byc renderowany w 3D. WychodziÅ‚em z menu wiec chce ze jego rotacja zostaÅ‚a przywr贸cona
                weaponParent.transform.parent.rotation = Quaternion.identity;

                // Same weapon and skin, with either a 3D request or an existing screen, means
                // nothing is loaded. Weapon and its parent get identity rotation, and rotating
                // previews are handed back to the rotating controller.
                weaponParent.transform.rotation = Quaternion.identity;
                if ((previewType & WeaponPreviewType.Rotate) == WeaponPreviewType.Rotate)
                {
                    WeaponRotatingController.instance.SetObjectToRotate(weaponParent.transform.parent);
                }
            }
            else
            {
                //jezeli tekstura ma nie byc renderowana na ekran(a chce byc w 3D w aktualnym widoku) lub tak nie jest, wczytuj teksture z screeshot
                IsScreenCreated = false;
                // Any other case reloads: the flags are reset, an existing model is destroyed for
                // 3D requests, and a new load is requested with updated keys.
                WeaponSuccesfullyLoaded = false;
                if (weaponParent.transform.childCount != 0 && (previewType & WeaponPreviewType.Render3D) == WeaponPreviewType.Render3D)
                {
                    Destroy(weaponParent.transform.GetChild(0).gameObject);
                }


                _currentWeaponkey = _weapon.itemKey;
                _currentSkinkey = _skin.inGameMaterialName;
                GunPrefabLoaderToMenuScript.instance.InstantiateWeaponInThisContainer(_currentWeaponkey, _currentSkinkey, this, size, previewType, textureDepth);
                
            }
        }

    }
}
