// Stand-in for the game's investigation screens (Assembly-CSharp): the player, people and rooms of
// the map, the play panel, the question panel, the answer panels with their name frames and the
// name picker, and the DLC answer panels. Clicks and buttons change the plain state their names
// say: a frame click opens the picker, a picked name fills the selected frame, a panel that opens
// pauses the story and closing it resumes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Player : MonoBehaviour
{
    public int CurrentRoomIndex;
    public Actor FollowedActor;

    /// <summary>Moves to the room of that index; false when the map has no such room.</summary>
    public bool MoveToRoom(int roomIndex)
    {
        if (!FindObjectsOfType<RoomController>().Any(room => room.RoomIndex == roomIndex)) return false;
        CurrentRoomIndex = roomIndex;
        FollowedActor = null;
        return true;
    }

    /// <summary>Follows the person, so the player is where they are.</summary>
    public bool FollowActor(Actor actor)
    {
        if (actor == null) return false;
        FollowedActor = actor;
        CurrentRoomIndex = actor.CurrentRoomIndex;
        return true;
    }

    public bool StopFollowing()
    {
        if (FollowedActor == null) return false;
        FollowedActor = null;
        return true;
    }
}

public class Actor : MonoBehaviour
{
    public int CurrentRoomIndex;
    /// <summary>The name the player marked this person with, as its position in the names; -1 unmarked.</summary>
    public int KeyIndex = -1;
}

public class RoomController : MonoBehaviour
{
    public int RoomIndex;
}

public class UIRoot : MonoSingleton<UIRoot>
{
    public GameObject PlayPanel, QuestionPanel, AnswerPanel, AnswerChooseNamePanel, SpecialAnswerPanel;
    public GameObject ConfirmPanel, ResultPanel, EndingPanel, EndingAnswerPanel;
    public Text SubtitleText;

    public void OnPressPlay() { SetState(GameMgr.GameState.Play); }
    public void OnPressPause() { SetState(GameMgr.GameState.Pause); }
    public void OnPressResume() { SetState(GameMgr.GameState.Play); }

    private static void SetState(GameMgr.GameState state)
    {
        GameMgr game = GameMgr.GetInstance;
        if (game != null) game.CurrentGameState = state;
    }

    public bool IsPlayBtnEnable()
    {
        PlayPanelController play = PlayPanel == null ? null : PlayPanel.GetComponent<PlayPanelController>();
        return play != null && play.PlayBtnGO != null && play.PlayBtnGO.activeInHierarchy;
    }

    /// <summary>Removes the speech bubbles on the map; there are none here.</summary>
    public void DestoryBullets() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSubtitle(string text)
    {
        if (SubtitleText != null) SubtitleText.text = text;
    }

    public void OnCloseAnswerChooseNamePanel()
    {
        if (AnswerChooseNamePanel != null) AnswerChooseNamePanel.SetActive(false);
    }
}

public class PlayPanelController : MonoBehaviour
{
    public GameObject PlayBtnGO, PauseBtnGo, ResumeBtnGo;

    public void OnClickResume()
    {
        UIRoot root = UIRoot.GetInstance;
        if (root != null) root.OnPressResume();
    }

    private void Update()
    {
        UpdateHotKeyProcess();
    }

    /// <summary>The game's own playback keys: Space pauses and resumes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateHotKeyProcess()
    {
        GameMgr game = GameMgr.GetInstance;
        if (game == null || !Input.GetKeyDown(KeyCode.Space)) return;
        if (game.CurrentGameState == GameMgr.GameState.Play) UIRoot.GetInstance.OnPressPause();
        else OnClickResume();
    }
}

public class QuestionPanelController : MonoBehaviour
{
    public Text TxtSubmitBtn;

    public bool IsSubmitBtnEnable()
    {
        Button submit = TxtSubmitBtn == null ? null : TxtSubmitBtn.GetComponentInParent<Button>(true);
        return submit != null && submit.interactable;
    }
}

/// <summary>A question row; clicking it opens the answer panel for it.</summary>
public class QuestionUI : MonoBehaviour, IPointerClickHandler
{
    public int QuestionIndex;

    public void OnPointerClick(PointerEventData eventData)
    {
        UIRoot root = UIRoot.GetInstance;
        if (root != null && root.AnswerPanel != null) root.AnswerPanel.SetActive(true);
    }
}

/// <summary>Answering pauses the story while the panel is open; closing it resumes the story.</summary>
public class AnswerPanelController : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable()
    {
        PauseStory();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDisable()
    {
        PlayPanelController playback = PlayPanelOf(UIRoot.GetInstance);
        if (playback != null) playback.OnClickResume();
    }

    internal static void PauseStory()
    {
        GameMgr game = GameMgr.GetInstance;
        if (game != null && game.CurrentGameState == GameMgr.GameState.Play) UIRoot.GetInstance.OnPressPause();
    }

    internal static PlayPanelController PlayPanelOf(UIRoot root)
    {
        return root == null || root.PlayPanel == null ? null : root.PlayPanel.GetComponent<PlayPanelController>();
    }

    public void OnClickClose()
    {
        gameObject.SetActive(false);
    }
}

/// <summary>
/// The DLC answer panel: a tab per question, each showing the answer panel of its prefab list
/// entry.
/// </summary>
public class SpecialAnswerPanelController : MonoBehaviour
{
    public List<GameObject> SpcialPanelPrefabList = new List<GameObject>();
    public List<Toggle> TabToggleList = new List<Toggle>();
    public int CurrentActiveTabIndex = -1;
    public bool Inited;

    public void Init() { Inited = true; }

    public SpAnswerPanelDLCBase GetSpAnswerPanelControllerByIndex(int index)
    {
        return index < 0 || index >= SpcialPanelPrefabList.Count ? null
            : SpcialPanelPrefabList[index].GetComponent<SpAnswerPanelDLCBase>();
    }

    public void OnClickTabToggle(Toggle tab, bool isOn)
    {
        if (!isOn) return;
        for (int i = 0; i < SpcialPanelPrefabList.Count; i++) SpcialPanelPrefabList[i].SetActive(i == CurrentActiveTabIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable()
    {
        AnswerPanelController.PauseStory();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDisable()
    {
        PlayPanelController playback = AnswerPanelController.PlayPanelOf(UIRoot.GetInstance);
        if (playback != null) playback.OnClickResume();
    }
}

public class SpAnswerPanelDLCBase : MonoBehaviour
{
    public Button CancelBtn;
    public int QuestionIndex;
    public Text QuestionText;
    public List<NameFrameUI> FrameList = new List<NameFrameUI>();
    public bool Submitted;

    public void OnClickSubmitBtn() { Submitted = true; }
}

public class SpAnswerPanelDLC1 : SpAnswerPanelDLCBase { }
public class SpAnswerPanelDLC2 : SpAnswerPanelDLCBase { }
public class SpAnswerPanelDLC3 : SpAnswerPanelDLCBase { }
public class SpAnswerPanelDLC5 : SpAnswerPanelDLCBase { }
public class SpAnswerPanelDLC7 : SpAnswerPanelDLCBase { }
public class SpAnswerPanelDLC8 : SpAnswerPanelDLCBase { }

public enum ENameFrameType { Name, Empty, BOOLMOVIE, BTN_Clear, Guess, Quantity }

/// <summary>An answer slot: clicking it selects it and opens the name picker.</summary>
public class NameFrameUI : MonoBehaviour, IPointerClickHandler
{
    public ENameFrameType Type;
    public int Index;
    public bool Selected, Flagged, Hovered;
    public int CurrentKeyIndex = -1;
    public int CurrentCount = 1, MaxCount = 1;
    public Text NameText;
    public Button ClearBtn, AddBtn, DeleteBtn;

    public void OnPointerClick(PointerEventData eventData)
    {
        Transform panel = transform.parent;
        foreach (NameFrameUI frame in panel == null ? new NameFrameUI[0] : panel.GetComponentsInChildren<NameFrameUI>(true))
            frame.Selected = false;
        Selected = true;
        UIRoot root = UIRoot.GetInstance;
        if (root != null && root.AnswerChooseNamePanel != null) root.AnswerChooseNamePanel.SetActive(true);
    }

    public void Fill(int key, string name)
    {
        Flagged = true;
        CurrentKeyIndex = key;
        if (NameText != null) NameText.text = name;
    }

    public void OnClickClearBtn()
    {
        Flagged = false;
        CurrentKeyIndex = -1;
        if (NameText != null) NameText.text = string.Empty;
    }

    /// <summary>Adds an empty slot after this one in its panel's frame list.</summary>
    public void OnClickAddBtn()
    {
        SpAnswerPanelDLCBase panel = GetComponentInParent<SpAnswerPanelDLCBase>(true);
        var slot = new GameObject(name).AddComponent<NameFrameUI>();
        slot.transform.SetParent(transform.parent);
        slot.Type = Type;
        slot.MaxCount = MaxCount;
        panel.FrameList.Insert(panel.FrameList.IndexOf(this) + 1, slot);
        Renumber(panel);
    }

    public void OnClickDeleteBtn()
    {
        SpAnswerPanelDLCBase panel = GetComponentInParent<SpAnswerPanelDLCBase>(true);
        panel.FrameList.Remove(this);
        Destroy(gameObject);
        Renumber(panel);
    }

    private static void Renumber(SpAnswerPanelDLCBase panel)
    {
        for (int i = 0; i < panel.FrameList.Count; i++)
        {
            panel.FrameList[i].Index = i;
            panel.FrameList[i].CurrentCount = panel.FrameList.Count;
        }
    }
}

/// <summary>A name in a picker; CurrentKey is its position among the names.</summary>
public class AnswerNameUI : MonoBehaviour, IPointerClickHandler
{
    public bool inited = true;
    public int CurrentKey;

    public string Name()
    {
        LocalizationUIText text = GetComponentInChildren<LocalizationUIText>(true);
        return text == null ? name : text.GetText();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ChooseAnswerPanelController answers = GetComponentInParent<ChooseAnswerPanelController>(true);
        if (answers != null) answers.Pick(this);
        ThirdDLCEndingChooseNamePanel ending = GetComponentInParent<ThirdDLCEndingChooseNamePanel>(true);
        if (ending != null) ending.Pick(this);
    }
}

/// <summary>The name picker of the answer panels: a picked name fills the selected frame.</summary>
public class ChooseAnswerPanelController : MonoBehaviour
{
    public List<AnswerNameUI> AnswerNameList = new List<AnswerNameUI>();

    public void Pick(AnswerNameUI name)
    {
        UIRoot root = UIRoot.GetInstance;
        NameFrameUI frame = root == null || root.AnswerPanel == null ? null
            : root.AnswerPanel.GetComponentsInChildren<NameFrameUI>().FirstOrDefault(f => f.Selected);
        if (frame != null) frame.Fill(name.CurrentKey, name.Name());
        if (root != null) root.OnCloseAnswerChooseNamePanel();
    }
}

public class TrialRoomController : MonoBehaviour
{
}

/// <summary>The trial room's clickable objects; CanClick says whether the game allows the click yet.</summary>
public class PadUIController : MonoBehaviour
{
    public bool CanClick;
}

public class DrugUIController : MonoBehaviour
{
    public bool CanClick;
    public Action OnClickAction;
}

public class RoomDoorUIController : MonoBehaviour
{
    public bool CanClick;
    public Action OnClickAction;
}

public class AshtrayUIController : MonoBehaviour
{
    public bool CanClick;
    public Action OnClickAction;
}
