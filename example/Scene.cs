/*
 * The launcher's scene, built in code as Unity would load it: objects, components, inspector fields
 * and button events. Popups and templates start inactive; scripts fill every text at runtime.
 *
 * Clickable paths (click PATH; Tooltip children on every side button):
 *   Canvas/Window/Minimize, Canvas/Window/Close          drag Canvas/Window/Bar DX DY
 *   Canvas/Game/Carrousel/{Previous,Next,Install,Update,Repair,Uninstall,Cancel}
 *   Canvas/Game/{Play,Refresh,Trailer,Folder,Plugins}   Canvas/Game/Status (its firewall link)
 *   Canvas/Links/{Changelog,Website,Discord,Youtube,Forum,Facebook,Reddit}
 *   Canvas/Language, Canvas/Options                     (e.g. Canvas/Links/Discord/Tooltip)
 *   Canvas/DiscordWidget/Header, Canvas/DiscordWidget/BodyGroup/{Join,Refresh}
 *   Canvas/Popups/Dialog/Close, Canvas/Popups/Dialog/Buttons/<text ID> (ok, cancel, yes, no, quit...)
 *   Canvas/Popups/Password/{OK,Close}                   type Canvas/Popups/Password/Field TEXT
 *   Canvas/Popups/Languages/Flags/<code> (en, es, fr, it, pl, pt), Canvas/Popups/Languages/{Back,Close}
 *   Canvas/Popups/SelfUpdater/{Update,Repair,Refresh,Cancel,Install,Close}
 *   Canvas/Popups/Settings/Buttons/{0,1,2,3,4,5,Back}, Canvas/Popups/Settings/Close
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
	public static void Build()
	{
		new GameObject("EventSystem").AddComponent<EventSystem>();
		var canvas = new GameObject("Canvas").AddComponent<Canvas>().transform;

		New<Logger>("Logger", canvas);
		New<Localization>("Localization", canvas);
		New<RentavexVersionManager>("VersionManager", canvas);
		// DiscordRichPresence switches its own object off when rich presence is off.
		var rpc = New<DiscordPresence.PresenceManager>("DiscordRPC", canvas);
		rpc.gameObject.AddComponent<DiscordRichPresence>();

		BuildWindow(canvas);
		var game = BuildGame(canvas);
		var links = New("Links", canvas).transform; // the game's links, outside its panel
		foreach (var type in new[] { SideButton.TypeButton.Changelog, SideButton.TypeButton.Website, SideButton.TypeButton.Discord,
			SideButton.TypeButton.Youtube, SideButton.TypeButton.Forum, SideButton.TypeButton.Facebook, SideButton.TypeButton.Reddit })
			Side(links, type.ToString(), type, game);
		Side(canvas, "Language", SideButton.TypeButton.Language);
		Side(canvas, "Options", SideButton.TypeButton.Options);
		BuildDiscordWidget(canvas);

		var channel = New<ChannelController>("Channel", canvas);
		channel.changeTip = Label(channel.transform, "ChangeTip");
		channel.ChannelTags = New("Tags", channel.transform);

		BuildPopups(canvas);
	}

	static void BuildWindow(Transform canvas)
	{
		var wm = New<WindowManager>("Window", canvas);
		var w = wm.transform;
		wm.background = New<Image>("Background", w);
		wm.drag = New<HorizontalLayoutGroup>("Bar", w).gameObject; // the title's parent, also the drag bar
		wm.title = Label(wm.drag.transform, "Title");
		var trigger = wm.drag.AddComponent<EventTrigger>();
		On(trigger, EventTriggerType.BeginDrag, wm.InitDrag);
		On(trigger, EventTriggerType.Drag, wm.DragWindow);
		On(trigger, EventTriggerType.EndDrag, wm.EndDrag);
		wm.credits = Label(w, "Credits");
		wm.minimize = Btn(w, "Minimize", wm.CallMinimize);
		wm.close = Btn(w, "Close", wm.CallClose);
	}

	static UpdaterManager BuildGame(Transform canvas)
	{
		var um = New<UpdaterManager>("Game", canvas);
		var g = um.transform;
		um.gameName = Game.IFSCL;
		um.titleImage = New<Image>("Title", g);
		um.iconImage = New<Image>("Icon", g);

		var status = New<TextMeshProUGUI>("Status", g).gameObject;
		status.AddComponent<UpdaterTextController>().linkedManager = um;
		status.AddComponent<TMPLinkManager>();

		um.progressBar = FilledBar(g, "Progress");
		var load = New<Image>("Load", g);
		load.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		load.sprite.name = "Loading";
		um.loadIcon = load.gameObject;

		var car = New<OptionsCarrousel>("Carrousel", g);
		var c = car.transform;
		car.Previous = Btn(c, "Previous", car.ShowPrev, "<");
		car.Next = Btn(c, "Next", car.ShowNext, ">");
		car.Install = Btn(c, "Install", um.StateDownloading, "");
		car.Update = Btn(c, "Update", um.StateDownloading, "");
		car.Repair = Btn(c, "Repair", um.StateDownloading, "");
		car.Uninstall = Btn(c, "Uninstall", um.Uninstall, "");
		car.Cancel = Btn(c, "Cancel", um.Cancel, "");
		um.optionsCarrousel = car;

		um.refreshButton = Btn(g, "Refresh", um.UpdateInternet, "");
		um.playButton = Btn(g, "Play", um.Play, "");

		var trailer = New<Image>("Trailer", g).gameObject;
		um.trailerButton = trailer.AddComponent<TrailerButton>();
		trailer.AddComponent<Button>().onClick.AddListener(um.trailerButton.OnClick);
		Label(trailer.transform);

		um.GameFolder = Side(g, "Folder", SideButton.TypeButton.InstallationFolder);
		um.LAPIButton = Side(g, "Plugins", SideButton.TypeButton.PluginsFolder);
		return um;
	}

	static void BuildDiscordWidget(Transform canvas)
	{
		var w = New<DiscordWidgetController>("DiscordWidget", canvas);
		w.data = new DiscordWidgetData(); // a serialized field: Unity gives it an empty instance

		var header = New<DiscordWidgetButtonMove>("Header", w.transform);
		header.posDown = Vector3.zero;
		header.posUp = new Vector3(0, 300, 0);
		header.gameObject.AddComponent<Button>().onClick.AddListener(header.OnClick);
		w.headerText = Label(header.transform);

		var bodyGroup = New<CanvasGroup>("BodyGroup", w.transform).transform;
		var scroll = New<CanvasGroup>("Scroll View", New("Body", bodyGroup).transform).transform;
		w.bodyContent = New<VerticalLayoutGroup>("Content", scroll);
		var content = w.bodyContent.transform;

		w.channelsHeader = Label(content, "ChannelsHeader");
		w.channelsContainer = New<VerticalLayoutGroup>("Channels", content).transform;
		var channel = New<DiscordWidgetChannelUI>("Channel", w.channelsContainer);
		channel.channelName = Label(channel.transform, "Name");
		channel.usersList = New<VerticalLayoutGroup>("Users", channel.transform).transform;
		channel.usersList.gameObject.SetActive(false);
		channel.channelData = new DiscordWidgetChannels();
		w.channelPrefab = channel;

		w.membersHeader = Label(content, "MembersHeader");
		w.membersContainer = New<VerticalLayoutGroup>("Members", content).transform;
		var member = New<DiscordWidgetMemberUI>("Member", w.membersContainer);
		member.profilePic = New<Image>("Avatar", member.transform);
		member.status = New<Image>("Status", member.transform);
		member.name = Label(member.transform, "Name");
		member.botSign = Label(member.transform, "Bot", "BOT").gameObject;
		member.game = New<TextMeshProUGUI>("Game", member.transform);
		w.memberPrefab = member;

		w.footerText = Label(bodyGroup, "Footer");
		w.joinButton = Btn(bodyGroup, "Join", null, ""); // Join is added once the data is in
		w.loading = New<Image>("Loading", bodyGroup);
		Btn(bodyGroup, "Refresh", w.Refresh);

		channel.gameObject.SetActive(false);
		member.gameObject.SetActive(false);
	}

	static void BuildPopups(Transform canvas)
	{
		var pm = New<PopupsManager>("Popups", canvas);
		var p = pm.transform; // each popup object is its own window (window/popup is its RectTransform)

		var password = pm.password = New<PasswordPopup>("Password", p);
		var pw = password.transform;
		password.prompt = Label(pw, "Prompt");
		password.checkText = Label(pw, "Check");
		password.inputField = New<InputField>("Field", pw);
		password.inputField.onValueChanged.AddListener(password.RefreshOk);
		password.okButton = Btn(pw, "OK", password.Check, "");
		password.okButton.interactable = false; // until something is typed (RefreshOk)
		password.okText = TextOf(password.okButton);
		Btn(pw, "Close", password.Cancel);

		var languages = pm.languages = New<LanguagesPopup>("Languages", p);
		var l = languages.transform;
		languages.popup = languages.GetComponent<RectTransform>();
		languages.title = Label(l, "Title");
		languages.flagsContainer = New<HorizontalLayoutGroup>("Flags", l).transform;
		var flag = New<Image>("Flag", languages.flagsContainer).gameObject; // the template each flag copies
		var flagLanguage = flag.AddComponent<LanguageButton>();
		flag.AddComponent<LayoutElement>().preferredWidth = 60;
		flag.AddComponent<Button>().onClick.AddListener(flagLanguage.Clicked); // remapped to each copy
		languages.prefab = flag;
		languages.returnToSettings = Btn(l, "Back", languages.Cancel, "").gameObject;
		Btn(l, "Close", languages.Cancel);

		var updater = pm.selfUpdater = New<SelfUpdaterUI>("SelfUpdater", p);
		var u = updater.transform;
		updater.title = Label(u, "Title");
		updater.statusText = Label(u, "Status");
		updater.progressBar = FilledBar(u, "Progress");
		updater.closeButton = Btn(u, "Close", updater.Cancel);
		SelfUpdaterUI.Buttons.OptionButton Option(string name, UnityAction onClick)
		{
			var b = Btn(u, name, onClick, "");
			b.gameObject.SetActive(false); // SelfUpdaterUI shows the options the state allows
			return new SelfUpdaterUI.Buttons.OptionButton { button = b, text = TextOf(b) };
		}
		updater.buttons = new SelfUpdaterUI.Buttons {
			update = Option("Update", updater.StartUpdate),
			repair = Option("Repair", updater.StartUpdate),
			refresh = Option("Refresh", updater.Refresh),
			cancel = Option("Cancel", updater.CancelUpdate),
			install = Option("Install", updater.Install),
		};

		var settings = pm.settings = New<SettingsPopup>("Settings", p);
		var s = settings.transform;
		settings.gameObject.AddComponent<CanvasGroup>();
		settings.popup = settings.GetComponent<RectTransform>();
		settings.title = Label(s, "Title");
		settings.buttonsContainer = New<VerticalLayoutGroup>("Buttons", s);
		foreach (var id in new[] { 0, 1, 2, 3, 4, 5, 10 }) {
			// SettingsButton.Setup wires its own click.
			var sb = New<SettingsButton>(id == 10 ? "Back" : id.ToString(), settings.buttonsContainer.transform);
			sb.id = id;
			sb.button = sb.gameObject.AddComponent<Button>();
			sb.description = Label(sb.transform);
			sb.toggableImage = New<Image>("Tick", sb.transform);
			settings.buttons.Add(sb);
		}
		Btn(s, "Close", settings.Cancel);

		// Last, so it shows over the other popups.
		var dialog = pm.dialog = New<DialogPopup>("Dialog", p);
		var d = dialog.transform;
		dialog.window = dialog.GetComponent<RectTransform>();
		dialog.title = Label(d, "Title");
		dialog.descr = New<TextMeshProUGUI>("Descr", d);
		var buttons = New<HorizontalLayoutGroup>("Buttons", d);
		buttons.spacing = 10;
		dialog.buttonsContainer = buttons.transform;
		// The option template is copied per option (OptionButton sets its listeners). It is active, so
		// copies are active when OptionButton.Setup looks for their Text child; its inactive holder keeps
		// it hidden and out of the container's clean-up.
		var templates = New("Templates", buttons.transform);
		var template = Btn(templates.transform, "Option", null, "");
		template.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 30);
		templates.SetActive(false);
		dialog.buttonPrefab = template.gameObject;
		dialog.closeButton = Btn(d, "Close", dialog.Cancel);

		foreach (var popup in new MonoBehaviour[] { dialog, password, languages, updater, settings })
			popup.gameObject.SetActive(false);
	}

	// A side button: Button (OnClick) and CanvasGroup on the object, a "Text" label, an "Images" icon
	// with a "Small" icon below it, and a "Tooltip" button (OnTooltipClick).
	static SideButton Side(Transform parent, string name, SideButton.TypeButton type, UpdaterManager um = null)
	{
		var sb = New<SideButton>(name, parent);
		sb.typeButton = type;
		sb.updaterManager = um;
		sb.gameObject.AddComponent<Button>().onClick.AddListener(sb.OnClick);
		sb.gameObject.AddComponent<CanvasGroup>();
		Label(sb.transform);
		New<Image>("Small", New<Image>("Images", sb.transform).transform);
		Btn(sb.transform, "Tooltip", sb.OnTooltipClick);
		return sb;
	}

	// A button; with text (even "") it gets a "Text" child holding it.
	static Button Btn(Transform parent, string name, UnityAction onClick, string text = null)
	{
		var b = New<Button>(name, parent);
		if (text != null) Label(b.transform, "Text", text);
		if (onClick != null) b.onClick.AddListener(onClick);
		return b;
	}

	static Text TextOf(Component c) => c.transform.Find("Text").GetComponent<Text>();

	static Text Label(Transform parent, string name = "Text", string text = "")
	{
		var t = New<Text>(name, parent);
		t.text = text;
		return t;
	}

	static Image FilledBar(Transform parent, string name)
	{
		var bar = New<Image>(name, parent);
		bar.type = Image.Type.Filled;
		bar.fillAmount = 0;
		return bar;
	}

	static void On(EventTrigger trigger, EventTriggerType type, UnityAction action)
	{
		var entry = new EventTrigger.Entry { eventID = type, callback = new EventTrigger.TriggerEvent() };
		entry.callback.AddListener(data => action());
		trigger.triggers.Add(entry);
	}

	static T New<T>(string name, Transform parent) where T : Component => New(name, parent).AddComponent<T>();

	static GameObject New(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}
}
