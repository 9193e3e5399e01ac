/*
 * Keeps one screen-space overlay canvas for each LayerType value and manages the panels created
 * from prefabs inside those canvases, together with a shared dimming backdrop on the modal layer.
 * Panels are tracked by prefab name in panelDict. Each ResourceLoadOption entry there holds the
 * spawned GameObject, the target layer, the effects and the load state. Opening either
 * instantiates at once or waits for an asynchronous multi-load, and either path may go through
 * PanelEffectUtil before panelOpenExcute runs; closing goes through panelCloseExcute, which first
 * closes sub-panels registered in subPanelDict. Every modal-layer change calls
 * updateModalBackgroud, which keeps the backdrop just beneath the topmost active modal panel, and
 * init must run first because layerDict is only built there.
 */
using System;
using System.Collections.Generic;
using common;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class LayerManager
{
	/// <summary>
	/// Created eagerly and returned by getInstance; the constructor does no setup, so init still
	/// has to be called before layers are used.
	/// </summary>
	private static LayerManager instance = new LayerManager();

	/// <summary>
	/// Maps each LayerType value to the root RectTransform of its canvas.
	/// </summary>
	private Dictionary<LayerType, RectTransform> layerDict;
	private bool inited;
	/// <summary>
	/// Passed to every CanvasScaler that CreateCanvas builds, so it is set in init before any
	/// canvas is created.
	/// </summary>
	private Vector2 referenceResolution;
	/// <summary>
	/// Full-screen backdrop on the modal layer, created on first use by createModalBackground and
	/// afterwards only hidden or shown.
	/// </summary>
	private RectTransform modalbackgroundTransform;

	/// <summary>
	/// Default backdrop colour as a 0xRRGGBB value read by createColor, plus its alpha;
	/// updateModalBackgroud replaces both with the top IModalPanel's values whenever they differ.
	/// </summary>
	public const uint DEFAULT_MADAL_BACKGROUND_COLOR = 0u;
	public const float DEFAULT_MODAL_BACKGROUND_ALPHA = 0.6f;
	/// <summary>
	/// Seconds used both for the backdrop fade and for the countdown that hides it after fading
	/// out.
	/// </summary>
	private const float FADE_MODAL_BACKGROUND_DURATION = 0.15f;

	private uint modalLayerBackgroundColor = DEFAULT_MADAL_BACKGROUND_COLOR;
	private float modalLayerBackgroundAlpha = DEFAULT_MODAL_BACKGROUND_ALPHA;
	/// <summary>
	/// Id of the pending countdown that hides the backdrop after its fade-out; 0 means no hide is
	/// pending, and updateModalBackgroud reads a non-zero id as a fade-out in progress.
	/// </summary>
	private int modalBackgroundTimerId;

	/// <summary>
	/// Per-prefab-name state for every panel requested; this class only adds entries, so a closed
	/// panel's option is reused on its next open.
	/// </summary>
	private Dictionary<string, ResourceLoadOption> panelDict = new Dictionary<string, ResourceLoadOption>();
	/// <summary>
	/// Parent prefab name to the prefab names of panels that listed it through ISubPanel;
	/// panelCloseExcute closes these along with the parent.
	/// </summary>
	private Dictionary<string, List<string>> subPanelDict = new Dictionary<string, List<string>>();
	private bool _enable = true;

	public static LayerManager getInstance()
	{
		return instance;
	}

	/// <summary>
	/// When false, open and close effects are skipped and the backdrop shows and hides without
	/// fading.
	/// </summary>
	public bool animationEnable { get; set; }

	public void init(int referenceWidth, int referenceHeight)
	{
		if (inited)
		{
			return;
		}
		referenceResolution = new Vector2(referenceWidth, referenceHeight);
		// Enum.GetValues returns values in ascending order, so canvases created later get higher
		// sorting orders and draw above earlier ones.
		Array layerTypes = Enum.GetValues(typeof(LayerType));
		layerDict = new Dictionary<LayerType, RectTransform>();
		int index = 0;
		foreach (LayerType layerType in layerTypes)
		{
			string layerName = layerType.ToString();
			// A canvas already in the scene under the layer's name is reused with its own
			// settings; only missing ones are created.
			GameObject canvasObject = GameObject.Find(layerName);
			if (canvasObject == null)
			{
				// index counts only created canvases, so the first one created gets sorting order
				// 10, the second 20, and so on.
				index++;
				int sortOrder = index * 10;
				// The tip layer gets no raycaster, so its contents never catch pointer clicks
				// meant for the layers below.
				bool useRaycaster = layerType != LayerType.LAYER_TIP;
				canvasObject = CreateCanvas(layerName, sortOrder, useRaycaster);
			}
			// Kept across scene loads so panels parented to the layers survive scene changes.
			UnityEngine.Object.DontDestroyOnLoad(canvasObject);
			layerDict.Add(layerType, canvasObject.transform as RectTransform);
		}

		// A reused scene canvas for the tip layer may bring its own raycaster; it is removed so
		// tips are click-through either way.
		GraphicRaycaster raycaster = layerDict[LayerType.LAYER_TIP].GetComponent<GraphicRaycaster>();
		if (raycaster != null)
		{
			UnityEngine.Object.Destroy(raycaster);
		}
		animationEnable = true;
	}

	/// <summary>
	/// A match value of 0 makes scaling follow screen width only; for example, a reference width of
	/// 1280 on a 2560-wide screen scales UI by 2 whatever the height.
	/// </summary>
	private GameObject CreateCanvas(string name, int sortOrder = 0, bool useRaycaster = true)
	{
		GameObject canvasObject = new GameObject(name);
		Canvas canvas = canvasObject.AddComponent<Canvas>();
		canvas.renderMode = RenderMode.ScreenSpaceOverlay;
		canvas.sortingOrder = sortOrder;

		CanvasScaler scaler = canvasObject.AddComponent<CanvasScaler>();
		scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
		scaler.referenceResolution = referenceResolution;
		scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
		scaler.matchWidthOrHeight = 0f;

		if (useRaycaster)
		{
			canvasObject.AddComponent<GraphicRaycaster>();
		}
		canvasObject.AddComponent<CanvasScalerFitter>();
		return canvasObject;
	}

	/// <summary>
	/// Unpacks a 0xRRGGBB value into 0–1 channels and ignores bits above 24; for example, 0x336699
	/// gives r = 0x33/255 = 0.2, g = 0x66/255 = 0.4 and b = 0x99/255 = 0.6.
	/// </summary>
	private Color createColor(uint color, float alpha)
	{
		float r = ((color & 0xFF0000u) >> 16) / 255f;
		float g = ((color & 0x00FF00u) >> 8) / 255f;
		float b = (color & 0x0000FFu) / 255f;
		return new Color(r, g, b, alpha);
	}

	private void createModalBackground()
	{
		// Anchors span the whole parent, and a transition-less Button on the image sends clicks on
		// the dimmed area to modalClickHandler instead of to panels beneath.
		GameObject bg = new GameObject("MODAL_BACKGROUND", new Type[] { typeof(RectTransform) });
		modalbackgroundTransform = bg.transform as RectTransform;
		modalbackgroundTransform.anchorMin = new Vector2(0f, 0f);
		modalbackgroundTransform.anchorMax = new Vector2(1f, 1f);
		modalbackgroundTransform.pivot = new Vector2(0.5f, 0.5f);

		Image image = bg.AddComponent<Image>();
		image.color = createColor(modalLayerBackgroundColor, modalLayerBackgroundAlpha);

		Button button = bg.AddComponent<Button>();
		button.onClick.AddListener(new UnityAction(modalClickHandler));
		button.transition = Selectable.Transition.None;

		Transform modalLayer = layerDict[LayerType.LAYER_MODAL];
		modalbackgroundTransform.SetParent(modalLayer, false);
		// With stretched anchors, sizing to the layer's rect leaves the backdrop exactly the size
		// of the layer.
		modalbackgroundTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (modalLayer as RectTransform).rect.width);
		modalbackgroundTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (modalLayer as RectTransform).rect.height);
	}

	/// <summary>
	/// Each active CanvasRenderer under the backdrop jumps to the start alpha, then
	/// Graphic.CrossFadeAlpha tweens it on unscaled time. This renderer alpha multiplies the Image
	/// colour's alpha rather than replacing it.
	/// </summary>
	private void fadeModalBackgroundAlpha(float from, float to, float duration)
	{
		foreach (CanvasRenderer canvasRenderer in modalbackgroundTransform.GetComponentsInChildren<CanvasRenderer>(false))
		{
			canvasRenderer.SetAlpha(from);
			Graphic graphic = canvasRenderer.GetComponent<Graphic>();
			if (graphic != null)
			{
				graphic.CrossFadeAlpha(to, duration, true);
			}
		}
	}

	/// <summary>
	/// Direct access to the backdrop renderer's alpha multiplier, used to snap it back to fully
	/// visible when a pending fade-out is cancelled.
	/// </summary>
	private float modalBackgroundFadeAlpha
	{
		get { return modalbackgroundTransform.GetComponent<CanvasRenderer>().GetAlpha(); }
		set { modalbackgroundTransform.GetComponent<CanvasRenderer>().SetAlpha(value); }
	}

	private void removeModalBackground()
	{
		// When animating, fade to 0 and hide after a countdown of the same length, but do nothing
		// if the backdrop is missing, already hidden, or a hide is already pending.
		if (animationEnable)
		{
			if (modalbackgroundTransform != null && modalbackgroundTransform.gameObject.activeSelf && modalBackgroundTimerId == 0)
			{
				float duration = FADE_MODAL_BACKGROUND_DURATION;
				modalBackgroundTimerId = TimerUtils.getInstance().setCountdown(duration, new CountdownOverHandler(delayRemoveModalBackground), null, 1f, 1);
				fadeModalBackgroundAlpha(1f, 0f, duration);
			}
		}
		else
		{
			// Without animation, any pending fade-out is cancelled and alpha restored to 1, so the
			// next show starts visible; the backdrop is then hidden at once.
			if (modalBackgroundTimerId > 0)
			{
				removeModalBackgroundTimer();
				modalBackgroundFadeAlpha = 1f;
			}
			delayRemoveModalBackground();
		}
	}

	private void delayRemoveModalBackground()
	{
		// The id is cleared first so updateModalBackgroud no longer treats a hide as pending.
		modalBackgroundTimerId = 0;
		if (modalbackgroundTransform != null && modalbackgroundTransform.gameObject.activeSelf)
		{
			modalbackgroundTransform.gameObject.SetActive(false);
		}
	}

	private void removeModalBackgroundTimer()
	{
		if (modalBackgroundTimerId > 0)
		{
			TimerUtils.getInstance().removeTimer(modalBackgroundTimerId);
			modalBackgroundTimerId = 0;
		}
	}
	
	/// <summary>
	/// Walks the modal layer from its last child (drawn on top) downward, skipping the backdrop and
	/// inactive children. The first panel found gets the click through IModalPanel if it implements
	/// it, and if none is found the backdrop is removed.
	/// </summary>
	private void modalClickHandler()
	{
		Transform modalLayer = layerDict[LayerType.LAYER_MODAL];
		IModalPanel modalPanel = null;
		Transform topPanel = null;
		for (int i = modalLayer.childCount; i > 0; i--)
		{
			topPanel = modalLayer.GetChild(i - 1);
			if (topPanel == modalbackgroundTransform || !topPanel.gameObject.activeSelf)
			{
				topPanel = null;
			}
			else
			{
				modalPanel = topPanel.GetComponent<IModalPanel>();
				break;
			}
		}

		if (topPanel == null)
		{
			removeModalBackground();
		}

		if (modalPanel != null)
		{
			modalPanel.onModalClick();
		}		
	}

	/// <summary>
	/// Opens a panel once its prefab and preloads are present, starting a multi-load if they are
	/// not; onPreloadComplete then finishes the open. A different PanelOpenOption for a known
	/// prefab name replaces the stored one and, when it has preloads, forces the load check again.
	/// </summary>
	public void addChildWithPrefabAsync(PanelOpenOption openOption, string[] closePrefabsWhenAdded = null, LayerType layer = LayerType.LAYER_BASE)
	{
		ResourceLoadOption option = null;
		if (panelDict.ContainsKey(openOption.prefabName))
		{
			option = panelDict[openOption.prefabName];
			if (openOption != option.openOption)
			{
				if (option.isLoaded && openOption.preloads != null)
				{
					option.isLoaded = false;
				}
				option.openOption = openOption;
			}
		}
		else
		{
			option = new ResourceLoadOption(openOption);
			panelDict.Add(openOption.prefabName, option);
		}
		option.closePrefabsWhenAdded = closePrefabsWhenAdded;
		option.layer = layer;
		// A new open request overrides an earlier request, made while the panel did not exist yet,
		// telling the pending load not to create it.
		if (option.cancelCreateAfterPreloaded)
		{
			option.cancelCreateAfterPreloaded = false;
		}

		bool loaded = option.isLoaded;
		if (!loaded)
		{
			// The prefab comes first, then the preloads; for example, two preloads give three
			// paths with the prefab at index 0.
			string[] paths = new string[(openOption.preloads != null ? openOption.preloads.Length : 0) + 1];
			paths[0] = option.prefab;
			if (paths.Length > 1)
			{
				option.preloads.CopyTo(paths, 1);
			}
			// If every path is already loaded, the panel opens now instead of going through the
			// loader.
			if (checkResourceIsLoaded(paths))
			{
				option.isLoaded = true;
				loaded = true;
			}
			else
			{
				// onPreloadComplete receives option.prefab as its name and looks that name up in
				// panelDict.
				MultiLoaderUtils.getInstance().loadMulti(paths, option.prefab, new OnMultiLoadComplete(onPreloadComplete), MultiLoaderProxyView.getInstance());
			}
		}

		if (loaded)
		{
			if (animationEnable && option.openEffect != PanelEffectType.none)
			{
				PanelEffectUtil.getInstance().handlerPanelOpenEffect(option, new PanelDisplayExcutor(panelOpenExcute));
				return;
			}
			panelOpenExcute(option);
		}
	}

	/// <summary>
	/// Marks the entry loaded, then opens it the same way as the immediate path unless creation was
	/// cancelled meanwhile or the panel already exists. Names not found in panelDict are ignored.
	/// </summary>
	private void onPreloadComplete(List<object> assets, string name)
	{
		ResourceLoadOption option = null;
		if (panelDict.ContainsKey(name))
		{
			option = panelDict[name];
			option.isLoaded = true;
			Debug.Log("界面加载完成：" + name);
			if (option.cancelCreateAfterPreloaded)
			{
				return;
			}
			if (option.gameObject != null)
			{
				return;
			}
			if (animationEnable && option.openEffect != PanelEffectType.none)
			{
				PanelEffectUtil.getInstance().handlerPanelOpenEffect(option, new PanelDisplayExcutor(panelOpenExcute));
				return;
			}
			panelOpenExcute(option);
		}
	}

	/// <summary>
	/// Returns the panel's GameObject, or null when no panel exists after the call.
	/// </summary>
	public GameObject addChildWithPrefab(PanelOpenOption info, string[] closePrefabsWhenAdded = null, LayerType layer = LayerType.LAYER_BASE)
	{
		Transform panel = addChildWithPrefab<Transform>(info, closePrefabsWhenAdded, layer);
		if (panel != null)
		{
			return panel.gameObject;
		}
		return null;
	}

	/// <summary>
	/// Loads the prefab on the spot if needed and opens the panel at once. Preloads are then
	/// fetched in the background with creation cancelled, so onPreloadComplete only marks the entry
	/// loaded. closePrefabsWhenAdded and layer are applied only when the prefab name is new; later
	/// calls keep the stored values.
	/// </summary>
	public T addChildWithPrefab<T>(PanelOpenOption openOption, string[] closePrefabsWhenAdded = null, LayerType layer = LayerType.LAYER_BASE)
	{
		if (!AssetLoaderUtils.getInstance().hasAssetObject(openOption.prefabName))
		{
			AssetLoaderUtils.getInstance().load(openOption.prefabName);
		}

		ResourceLoadOption option = null;
		if (panelDict.ContainsKey(openOption.prefabName))
		{
			option = panelDict[openOption.prefabName];
		}
		else
		{
			option = new ResourceLoadOption(openOption);
			option.closePrefabsWhenAdded = closePrefabsWhenAdded;
			option.layer = layer;
			panelDict.Add(openOption.prefabName, option);
		}

		if (animationEnable && option.openEffect != PanelEffectType.none)
		{
			PanelEffectUtil.getInstance().handlerPanelOpenEffect(option, new PanelDisplayExcutor(panelOpenExcute));
		}
		else
		{
			panelOpenExcute(option);
		}

		if (openOption.preloads != null && openOption.preloads.Length != 0 && !option.isLoaded)
		{
			option.cancelCreateAfterPreloaded = true;
			MultiLoaderUtils.getInstance().loadMulti(openOption.preloads, openOption.prefabName, new OnMultiLoadComplete(onPreloadComplete), null, null);
		}

		// When an open effect defers creation, as the black fade does until the screen is dark, no
		// panel exists yet and default(T) is returned.
		if (option.gameObject)
		{
			return option.gameObject.GetComponent<T>();
		}
		return default(T);
	}

	/// <summary>
	/// Reparents while keeping local position, rotation and scale; a transform already on this
	/// layer is left alone and triggers no backdrop update.
	/// </summary>
	public void addChild(Transform t, LayerType layer)
	{
		Transform parent = layerDict[layer];
		if (t.parent == parent)
		{
			return;
		}
		t.SetParent(parent, false);
		if (layer == LayerType.LAYER_MODAL)
		{
			updateModalBackgroud();
		}
	}

	/// <summary>
	/// Modal children are deactivated before Destroy because Destroy only takes effect at the end
	/// of the frame; otherwise the immediate backdrop update would still count them as the top
	/// panel.
	/// </summary>
	public void removeChild(Transform t, bool destroy = true)
	{
		bool isModal = t.parent == layerDict[LayerType.LAYER_MODAL];
		if (destroy)
		{
			if (isModal)
			{
				t.gameObject.SetActive(false);
			}
			UnityEngine.Object.Destroy(t.gameObject);
		}
		else if (t.gameObject.activeSelf)
		{
			t.gameObject.SetActive(false);
		}

		if (isModal)
		{
			updateModalBackgroud();
		}
	}

	public void removeChildWithPrefab(PanelOpenOption info, bool ignoreCloseEffect = false)
	{
		removeChildWithPrefab(info.prefabName, ignoreCloseEffect);
	}

	public void removeChildrenWithPrefabs(string[] prefabNames, bool ignoreCloseEffect = false)
	{
		foreach (string prefabName in prefabNames)
		{
			removeChildWithPrefab(prefabName, ignoreCloseEffect);
		}
	}

	/// <summary>
	/// Unknown names are ignored. A panel not yet created has its pending creation cancelled.
	/// Otherwise the close effect, if enabled and not skipped, runs before panelCloseExcute.
	/// </summary>
	public void removeChildWithPrefab(string prefabName, bool ignoreCloseEffect = false)
	{
		ResourceLoadOption option = null;
		panelDict.TryGetValue(prefabName, out option);
		if (option == null)
		{
			return;
		}
		if (option.gameObject == null)
		{
			option.cancelCreateAfterPreloaded = true;
			return;
		}
		if (animationEnable && option.closeEffect != PanelEffectType.none && !ignoreCloseEffect)
		{
			PanelEffectUtil.getInstance().handlerPanelCloseEffect(option, new PanelDisplayExcutor(panelCloseExcute));
			return;
		}
		panelCloseExcute(option);
	}

	public GameObject getChildByPrefab(string prefabName)
	{
		ResourceLoadOption option = null;
		panelDict.TryGetValue(prefabName, out option);
		if (option == null)
		{
			return null;
		}
		return option.gameObject;
	}

	public T getChildByPrefab<T>(string prefabName)
	{
		ResourceLoadOption option = null;
		panelDict.TryGetValue(prefabName, out option);
		if (option == null || option.gameObject == null)
		{
			return default(T);
		}
		return option.gameObject.GetComponent<T>();
	}

	/// <summary>
	/// True only while the panel exists and is itself active; the activity of its parents is not
	/// checked.
	/// </summary>
	public bool isPopup(string prefabName)
	{
		ResourceLoadOption option = null;
		panelDict.TryGetValue(prefabName, out option);
		if (option == null)
		{
			return false;
		}
		return option.gameObject != null && option.gameObject.activeSelf;
	}

	/// <summary>
	/// Instantiates the loaded prefab under the option's layer. If the instance carries an
	/// ISubPanel, it is registered under each listed parent so that closing a parent also closes
	/// it. initPosition records the local position right after creation.
	/// </summary>
	private void createPrefab(ResourceLoadOption option)
	{
		GameObject prefab = (GameObject)AssetLoaderUtils.getInstance().getAssetObject(option.prefab, null);
		Transform parent = layerDict[option.layer];
		option.gameObject = UnityEngine.Object.Instantiate<GameObject>(prefab, parent, false);

		ISubPanel subPanel = option.gameObject.GetComponent<ISubPanel>();
		if (subPanel != null)
		{
			foreach (string parentPrefab in subPanel.parentPrefabs)
			{
				registParentPanel(parentPrefab, option.prefab);
			}
		}
		option.initPosition = option.gameObject.transform.localPosition;
	}

	private void setPrefabActive(ResourceLoadOption option)
	{
		if (!option.gameObject.activeSelf)
		{
			option.gameObject.SetActive(true);
		}
		// A reopened panel is moved last among its siblings so it draws above the rest of its
		// layer.
		if (option.gameObject.transform.GetSiblingIndex() != option.gameObject.transform.parent.childCount - 1)
		{
			option.gameObject.transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Final step of every open path, reached directly or through an effect handler; panels in
	/// closePrefabsWhenAdded are closed first, with their close effects, before this one is shown
	/// or created.
	/// </summary>
	private void panelOpenExcute(ResourceLoadOption option)
	{
		if (option.closePrefabsWhenAdded != null)
		{
			removeChildrenWithPrefabs(option.closePrefabsWhenAdded, false);
		}

		if (option.gameObject != null)
		{
			setPrefabActive(option);
		}
		else
		{
			createPrefab(option);
		}

		if (option.layer == LayerType.LAYER_MODAL)
		{
			updateModalBackgroud();
		}
	}

	private void panelCloseExcute(ResourceLoadOption option)
	{
		// Sub-panels are only handled while the parent is still active; sub-panels not yet created
		// have their pending creation cancelled instead.
		if (option.gameObject.activeSelf)
		{
			List<string> subPanels = null;
			subPanelDict.TryGetValue(option.prefab, out subPanels);
			if (subPanels != null && subPanels.Count > 0)
			{
				foreach (string subPrefab in subPanels)
				{
					ResourceLoadOption subOption = null;
					panelDict.TryGetValue(subPrefab, out subOption);
					if (subOption != null)
					{
						if (subOption.gameObject != null)
						{
							removeChildWithPrefab(subPrefab, false);
						}
						else
						{
							subOption.cancelCreateAfterPreloaded = true;
						}
					}
				}
			}
		}

		// Destroying clears the reference so the next open instantiates afresh; modal panels are
		// deactivated first for the same end-of-frame reason as in removeChild.
		if (option.destroyWhenClose)
		{
			if (option.layer == LayerType.LAYER_MODAL)
			{
				option.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(option.gameObject);
			}
			else
			{
				UnityEngine.Object.Destroy(option.gameObject);
			}
			option.gameObject = null;
		}
		else if (option.gameObject.activeSelf)
		{
			option.gameObject.SetActive(false);
		}

		if (option.layer == LayerType.LAYER_MODAL)
		{
			updateModalBackgroud();
		}
	}

	/// <summary>
	/// Runs after any modal-layer change. It finds the topmost active panel as modalClickHandler
	/// does and hides the backdrop if there is none. Otherwise it adopts that panel's IModalPanel
	/// colour and alpha, shows the backdrop (creating it on first use), and fades it in if it was
	/// hidden or fading out.
	/// </summary>
	private void updateModalBackgroud()
	{
		Transform modalLayer = layerDict[LayerType.LAYER_MODAL];
		IModalPanel modalPanel = null;
		Transform topPanel = null;
		for (int i = modalLayer.childCount; i > 0; i--)
		{
			topPanel = modalLayer.GetChild(i - 1);
			if (topPanel == modalbackgroundTransform || !topPanel.gameObject.activeSelf)
			{
				topPanel = null;
			}
			else
			{
				modalPanel = topPanel.GetComponent<IModalPanel>();
				break;
			}
		}

		if (topPanel == null)
		{
			removeModalBackground();
			return;
		}

		bool colorChanged = false;
		if (modalPanel != null)
		{
			// Panels without IModalPanel keep whatever colour and alpha the previous top panel
			// set.
			colorChanged = modalLayerBackgroundAlpha != modalPanel.modalAlpha || modalLayerBackgroundColor != modalPanel.modalColor;
		}
		if (colorChanged)
		{
			modalLayerBackgroundColor = modalPanel.modalColor;
			modalLayerBackgroundAlpha = modalPanel.modalAlpha;
		}

		bool needFadeIn = false;
		if (modalbackgroundTransform == null)
		{
			needFadeIn = true;
			createModalBackground();
		}
		else
		{
			if (!modalbackgroundTransform.gameObject.activeSelf)
			{
				needFadeIn = true;
				modalbackgroundTransform.gameObject.SetActive(true);
			}
			else if (modalBackgroundTimerId > 0)
			{
				needFadeIn = true;
			}

			if (colorChanged)
			{
				modalbackgroundTransform.GetComponent<Image>().color = createColor(modalLayerBackgroundColor, modalLayerBackgroundAlpha);
			}
		}

		if (animationEnable && needFadeIn)
		{
			removeModalBackgroundTimer();
			fadeModalBackgroundAlpha(0f, 1f, FADE_MODAL_BACKGROUND_DURATION);
		}
		else if (modalBackgroundTimerId > 0)
		{
			removeModalBackgroundTimer();
			modalBackgroundFadeAlpha = 1f;
		}

		// Leaves the top panel last and the backdrop just before it; for example, with four
		// children the panel ends at index 3 and the backdrop at 2, dimming everything below.
		if (topPanel.GetSiblingIndex() != modalLayer.childCount - 1)
		{
			topPanel.SetAsLastSibling();
		}
		if (modalbackgroundTransform.GetSiblingIndex() != modalLayer.childCount - 2)
		{
			modalbackgroundTransform.SetSiblingIndex(modalLayer.childCount - 2);
		}
	}

	/// <summary>
	/// True only when every path already has a loaded asset; an empty array gives true.
	/// </summary>
	private bool checkResourceIsLoaded(string[] paths)
	{
		foreach (string path in paths)
		{
			if (!AssetLoaderUtils.getInstance().hasAssetObject(path))
			{
				return false;
			}
		}
		return true;
	}

	private void registParentPanel(string parentPrefab, string subPrefab)
	{
		List<string> subPanels = null;
		if (subPanelDict.ContainsKey(parentPrefab))
		{
			subPanels = subPanelDict[parentPrefab];
		}
		else
		{
			subPanels = new List<string>();
			subPanelDict.Add(parentPrefab, subPanels);
		}

		// Each sub-panel is listed once per parent, however many instances register it.
		if (subPanels.Count > 0 && subPanels.Contains(subPrefab))
		{
			return;
		}
		subPanels.Add(subPrefab);
	}

	/// <summary>
	/// Turning this off sets blocksRaycasts to false on a CanvasGroup for every layer except the
	/// tip layer, adding the group if absent, so panels stop taking pointer input while tips are
	/// unaffected. Setting the current value does nothing.
	/// </summary>
	public bool enable
	{
		get
		{
			return _enable;
		}
		set
		{
			if (_enable == value)
			{
				return;
			}
			_enable = value;

			RectTransform tipLayer = layerDict[LayerType.LAYER_TIP];
			foreach (Transform layerTransform in layerDict.Values)
			{
				if (layerTransform == tipLayer)
				{
					continue;
				}
				CanvasGroup canvasGroup = layerTransform.GetComponent<CanvasGroup>();
				if (canvasGroup == null)
				{
					canvasGroup = layerTransform.gameObject.AddComponent<CanvasGroup>();
				}
				canvasGroup.blocksRaycasts = value;
			}
		}
	}
}
