// Stand-in for the game's menus and start screens (Assembly-CSharp): the main and pause menu with
// its options and confirmation, the DLC menu with its credits, the rolling credits, the
// press-any-key wait, and the start sequence of language, licence, disclaimer and main menu.
// Buttons of these screens are wired by whoever builds the scene, as the scene files are.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIMainMenuComponent : MonoBehaviour
{
    public GameObject Background, OptionBackground, ButtonLstObject;
    public UIMainMenuDoubleCheck DoubleCheckCom;
    public bool IsStartMenu;
    public PlayableDirector PlayableAnimation;

    private bool _isBtnAnimationOver()
    {
        return PlayableAnimation == null || PlayableAnimation.state != PlayState.Playing;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsInGlitchEffect()
    {
        return PlayableAnimation != null && PlayableAnimation.state == PlayState.Playing;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !IsInGlitchEffect()) _escapeClick(true);
    }

    /// <summary>Escape closes the topmost open layer of the menu, or opens the pause menu.</summary>
    private void _escapeClick(bool byKey)
    {
        if (DoubleCheckCom != null && DoubleCheckCom.gameObject.activeSelf) DoubleCheckCom.gameObject.SetActive(false);
        else if (OptionBackground != null && OptionBackground.activeSelf) OptionBackground.SetActive(false);
        else if (Background != null && Background.activeSelf) OnClickReturnToGame();
        else if (Background != null)
        {
            Background.SetActive(true);
            GlobalManager global = GlobalManager.GetInstance;
            if (global != null) global.IsPaused = true;
        }
    }

    public void OnClickReturnToGame()
    {
        Background.SetActive(false);
        GlobalManager global = GlobalManager.GetInstance;
        if (global != null) global.IsPaused = false;
    }
}

public class UIMainMenuButton : MonoBehaviour
{
    public Text TxtButton;
    public Action OnButtonClickAction;
}

/// <summary>A confirmation: its text and the actions of its confirm and cancel buttons.</summary>
public class UIMainMenuDoubleCheck : MonoBehaviour
{
    public Text m_txtDesc;
    public Button BtnConfirm, BtnCancel;

    public void SetDoubleCheckData(string descriptionTag, UnityAction confirm, UnityAction cancel, UnityAction close)
    {
        LocalizationManager localization = LocalizationManager.GetInstance;
        m_txtDesc.text = localization == null ? descriptionTag : localization.GetText(descriptionTag);
        Wire(BtnConfirm, confirm, close);
        Wire(BtnCancel, cancel, close);
    }

    private void Wire(Button button, UnityAction action, UnityAction close)
    {
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
            if (action != null) action();
            if (close != null) close();
        });
    }
}

public class DLCData
{
    public uint DLCAppid;
}

/// <summary>The menu of one DLC: its new game with a confirmation, its credits, and the way back.</summary>
public class UIMainMenuDLCMenu : MonoBehaviour
{
    public DLCData m_dlcData = new DLCData();
    public UIMainMenuDoubleCheck DoubleCheckCom;
    public string TagNewGameDesc = "DLCNewGameDesc";
    public UICreditComponent CreditCom;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClickDLCNewGame()
    {
        DoubleCheckCom.SetDoubleCheckData(TagNewGameDesc, _OnStartmenuNewGame, OnClickCancel, _OnInitAction);
        DoubleCheckCom.gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClickCancel()
    {
        DoubleCheckCom.gameObject.SetActive(false);
    }

    /// <summary>Shows the menu as it opens, with no confirmation up.</summary>
    private void _OnInitAction()
    {
        DoubleCheckCom.gameObject.SetActive(false);
    }

    /// <summary>Starts this DLC's new game in its first scene.</summary>
    private void _OnStartmenuNewGame()
    {
        GameSaveManager save = GameSaveManager.GetInstance;
        if (save != null)
        {
            save.DlcGame = true;
            save.CurrentDlcID = m_dlcData.DLCAppid;
        }
        SceneManager.LoadScene(m_dlcData.DLCAppid == 1065280u ? "FreeDLCLevel1"
            : m_dlcData.DLCAppid == 1123960u ? "SecondDLCLevel1" : "ThirdDLCLevel1");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClickBackToMenu()
    {
        gameObject.SetActive(false);
    }
}

public class UIMainMenuOption : MonoBehaviour
{
    public UIMainMenuCheckButton BtnFullScreen;
    public UIMainMenuDropDown DropDownCom;

    /// <summary>
    /// Applies the display mode: a change made in the drop-down (option 0 is fullscreen), else the
    /// fullscreen check.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyModify()
    {
        Screen.fullScreen = DropDownCom.m_nLastChange >= 0 ? DropDownCom.value == 0 : BtnFullScreen.IsCheck();
        DropDownCom.m_nLastChange = -1;
    }
}

/// <summary>A button that flips its check each time it is pressed.</summary>
public class UIMainMenuCheckButton : Button
{
    public bool m_bCheck;

    public bool IsCheck() { return m_bCheck; }

    private void Awake()
    {
        onClick.AddListener(() => m_bCheck = !m_bCheck);
    }
}

/// <summary>A drop-down that remembers the option last chosen in it, -1 when none since the last apply.</summary>
public class UIMainMenuDropDown : Dropdown
{
    public int m_nLastChange = -1;

    private void Awake()
    {
        onValueChanged.AddListener(value => m_nLastChange = value);
    }
}

public class UICreditComponent : MonoBehaviour
{
    public UICreditViewComponent CreditViewCom;
    public GameObject ObjCloseButton;

    public void BackToMainMenu()
    {
        gameObject.SetActive(false);
    }
}

/// <summary>The rolling credits: m_bPlaying is set while the roll runs, from the moment it shows.</summary>
public class UICreditViewComponent : MonoBehaviour
{
    public bool m_bPlaying;
    public GameObject CreditSkip;

    private void OnEnable()
    {
        m_bPlaying = true;
    }
}

public class UICreditElementComponent : MonoBehaviour
{
}

/// <summary>Waits for any key, then runs its action.</summary>
public class UIPressAnyKeyComponent : MonoBehaviour
{
    public Action m_ac;

    private void Update()
    {
        WaitKey();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void WaitKey()
    {
        if (Input.anyKeyDown && m_ac != null) m_ac();
    }
}

/// <summary>
/// The start sequence: the language choice fades into the licence; agreeing plays the logo video
/// (there is none here, so it is over at once), which shows the disclaimer; its fade-out shows the
/// main menu.
/// </summary>
public class StartMenuSettingComponent : MonoBehaviour
{
    public StartMenuUserLicense UserLicenseObject;
    public Text TxtDisclaimerText;
    public GameObject StartMainMenu;
    public bool m_bStartFadeOutDisclaimerText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void _startFadeLanguage()
    {
        UserLicenseObject.gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerAgreeLicense()
    {
        UserLicenseObject.gameObject.SetActive(false);
        _nextLogoVideoOver();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void _nextLogoVideoOver()
    {
        TxtDisclaimerText.gameObject.SetActive(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void _fadeOutDisclaimerText()
    {
        m_bStartFadeOutDisclaimerText = true;
        TxtDisclaimerText.gameObject.SetActive(false);
        StartMainMenu.SetActive(true);
    }
}

public class StartMenuUserLicense : MonoBehaviour
{
    public GameObject NotifyObject;
    public Button BtnAgree;
    public StartMenuSettingComponent StartMenuComponent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClickDisagree()
    {
        NotifyObject.SetActive(true);
    }

    /// <summary>Closing the notice quits the game; here the notice only closes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClickCloseNotify()
    {
        NotifyObject.SetActive(false);
    }
}
