// The start: stands in for the app's Unity scene "BookReader": the reader canvas with
// ReaderController and its page and comic PanelControllers, the input surface, the reader menu,
// and the reader's model and hotspot managers. Only the references the inspector would hold, the
// arrays the code indexes, the objects the code finds and the menu's buttons with their saved calls
// are made here; the engine stand-in wires the remaining engine components and art.
using UnityEngine;
using UnityEngine.UI;
using static AppStart.SceneKit;

namespace AppStart
{
	public static class BookReaderScene
	{
		public static void Build()
		{
			GameObject canvasGO = Obj("ReaderCanvas");
			Canvas canvas = canvasGO.AddComponent<Canvas>();
			canvasGO.AddComponent<CanvasScaler>();
			canvasGO.AddComponent<InitialiseWithGlobalCamera>().canvas = canvas;
			RectTransform canvasRT = canvasGO.GetComponent<RectTransform>();
			ReaderController reader = canvasGO.AddComponent<ReaderController>();
			reader.myCanvas = canvas;

			// Three page controllers and three comic-panel controllers (previous, current, next).
			GameObject panels = Obj("Panels", canvasGO);
			reader.panelsParent = panels.GetComponent<RectTransform>();
			reader.landscapePanels = new PanelController[3];
			reader.comicPanels = new PanelController[3];
			for (int i = 0; i < 3; i++)
			{
				reader.landscapePanels[i] = Pages("PagePanel" + i, panels, PanelController.PanelType.Landscape, canvasRT);
				reader.comicPanels[i] = Pages("ComicPanel" + i, panels, PanelController.PanelType.Comic, canvasRT);
			}
			// The comic zoom animates this image over the panels; PanelController tints it.
			GameObject zoom = Obj("ZoomInPanel", panels);
			reader.zoomInImage = zoom.AddComponent<Image>();
			reader.zoomInPanel = zoom.GetComponent<RectTransform>();

			// The full-screen surface that takes the reader's drags, taps and long presses.
			GameObject touch = Obj("InteractionImage", canvasGO);
			touch.AddComponent<Image>();
			touch.AddComponent<ReaderInteractionController>().canvasTransform = canvasRT;

			BuildMenu(canvasGO, reader);

			Obj("DataManager").AddComponent<DataManager>();
			// The hotspot pool is made from this prefab.
			HotspotsManager hotspots = Obj("HotspotsManager").AddComponent<HotspotsManager>();
			hotspots.soundHotspotPrefab = Prefab("SoundHotspot");
			hotspots.soundHotspotPrefab.AddComponent<SoundHotspot>();
			Obj("MicrophoneController").AddComponent<MicrophoneController>();
			Finish();
		}

		static PanelController Pages(string name, GameObject parent, PanelController.PanelType type, RectTransform canvasRT)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<GridLayoutGroup>();
			PanelController panel = go.AddComponent<PanelController>();
			panel.panelType = type;
			panel.canvasTransform = canvasRT;
			// A spread shows two page images side by side.
			panel.img = new Image[] { Obj("Page0", go).AddComponent<Image>(), Obj("Page1", go).AddComponent<Image>() };
			return panel;
		}

		static void BuildMenu(GameObject canvasGO, ReaderController reader)
		{
			GameObject ui = Obj("ReaderUI", canvasGO);
			ReaderUIController menu = ui.AddComponent<ReaderUIController>();
			GameObject menuParent = Obj("Menu", ui);
			menu.menuParent = menuParent.GetComponent<RectTransform>();
			// The menu slides these three out to their corners.
			menu.exitButtonRT = Tap("ExitButton", menuParent, menu, "CloseBook");
			menu.helpButtonRT = Tap("HelpButton", menuParent, menu, "PlayHelpVideo");
			menu.optionsButtonRT = Tap("OptionsButton", menuParent, menu, "ShowResetOptions", "true");
			menu.menuButton = Tap("MenuButton", ui, menu, "ToggleMenu");
			// The page number hides with the menu button.
			reader.pageText = Label("PageNumber", ui);
			menu.pageNumberText = reader.pageText.GetComponent<RectTransform>();
			GameObject options = Obj("Options", ui);
			menu.optionsTransform = options.GetComponent<RectTransform>();
			Tap("SaveButton", options, menu, "SaveBook");
			menu.ResetButtonImage = Tap("ResetButton", options, menu, "ResetBook").GetComponent<Image>();
			Tap("CloseButton", options, menu, "ExitResetMode");
		}

		/// <summary>A button whose tap calls the reader menu's method.</summary>
		static RectTransform Tap(string name, GameObject parent, ReaderUIController menu, string method, string argument = null)
		{
			Button button = MakeButton(name, parent);
			SceneCall.On(button, menu, method, argument);
			return button.GetComponent<RectTransform>();
		}
	}
}
