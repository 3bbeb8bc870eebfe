// Stand-in for the game's movie screens and the Black Guanyin ending (Assembly-CSharp): the movie
// canvas with its skip and end flags, the DLC movie component, and the ending's questions, name
// picker and wrong-answer panel.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MovieEstimationCanvas : MonoBehaviour
{
    public bool m_bShowSkip;
    public bool m_bIsOvered;

    /// <summary>Ends the movie, as its skip does.</summary>
    private void _OverVideo()
    {
        m_bIsOvered = true;
    }
}

public class MovieEstimationComponent : MonoBehaviour
{
    public bool IsBeginPlay;
    public RawImage ImgForVideo;
}

public class ThirdDLCEndingLogic : MonoBehaviour
{
    public int CurrentIndex;
    public List<GameObject> LevelActorsRootList = new List<GameObject>();
    public List<GameObject> LevelRoomsRootList = new List<GameObject>();
    public Graphic FadeImage;
    public ThirdDLCEndingAnswerPanel AnswerPanel;
    public GameObject WrongAnswerPanelGo;
    public ThirdDLCEndingChooseNamePanel ChooseNamePanel;
    public Text LevelTime;

    public void OnClickAnswerBtn()
    {
        AnswerPanel.gameObject.SetActive(true);
    }

    public void OnHideChooseNamePanel()
    {
        ChooseNamePanel.gameObject.SetActive(false);
    }

    /// <summary>Moves on to the next question, whose answer panel is closed and its slot empty.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GotoNextStatus()
    {
        CurrentIndex++;
        AnswerPanel.gameObject.SetActive(false);
        AnswerPanel.CurrentLockFrame.Flagged = false;
    }
}

public class ThirdDLCEndingAnswerPanel : MonoBehaviour
{
    public ThirdDLCEndingFrameNameUI CurrentLockFrame;
}

/// <summary>The ending's answer slot: clicking it opens the name picker.</summary>
public class ThirdDLCEndingFrameNameUI : MonoBehaviour, IPointerClickHandler
{
    public bool Flagged, Hovered;
    public Button ClearBtn;
    public Text NameText;
    public bool Inited;

    public void Init() { Inited = true; }

    public void OnPointerClick(PointerEventData eventData)
    {
        ThirdDLCEndingLogic logic = FindObjectOfType<ThirdDLCEndingLogic>();
        if (logic != null) logic.ChooseNamePanel.gameObject.SetActive(true);
    }

    public void Fill(string name)
    {
        Flagged = true;
        NameText.text = name;
    }
}

public class ThirdDLCEndingChooseNamePanel : MonoBehaviour
{
    public List<AnswerNameUI> AnswerNameList = new List<AnswerNameUI>();

    public void Pick(AnswerNameUI name)
    {
        ThirdDLCEndingLogic logic = FindObjectOfType<ThirdDLCEndingLogic>();
        if (logic != null && logic.AnswerPanel.CurrentLockFrame != null) logic.AnswerPanel.CurrentLockFrame.Fill(name.Name());
    }
}
