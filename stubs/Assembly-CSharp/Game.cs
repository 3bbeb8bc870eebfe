// Stand-in for the game's own managers and state (Assembly-CSharp): the singletons that hand out
// the instance the scene holds, the game state and story timeline, the save and its DLC, the
// flow status, localization, the video manager, and the platform's DLC ownership service. Each
// method changes the plain state its name says; there are no game rules.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T GetInstance { get { return FindObjectOfType<T>(); } }
}

public class GameMgr : MonoSingleton<GameMgr>
{
    public enum GameState { Menu, Prologue, Play, Pause, StoryPlaying, Gameing }

    public GameState CurrentGameState;
    public OneTimeline StoryTimeline;
    public Player Player;
    public List<Actor> ActorList = new List<Actor>();
    public uint DlcVersionTag;
    /// <summary>Which of the three level endings is running, 0 for none.</summary>
    public int LevelEnding;

    public bool IsLevelEnding1() { return LevelEnding == 1; }
    public bool IsLevelEnding2() { return LevelEnding == 2; }
    public bool IsLevelEnding3() { return LevelEnding == 3; }

    public void SetTimelineProgress(double progress)
    {
        StoryTimeline.CurrentTime = progress * StoryTimeline.TotalTime;
    }

    /// <summary>Restarts the chapter by loading its scene again.</summary>
    public void RestartGame()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}

public class OneTimeline : MonoBehaviour
{
    public double TotalTime;
    public double CurrentTime;
    public bool FreeDlcStage2;

    public double GetTotalTime() { return TotalTime; }
    public double GetCurrentTime() { return CurrentTime; }
    public bool IsFreeDlcStage2() { return FreeDlcStage2; }
}

public class TimelineManager : MonoSingleton<TimelineManager>
{
    public OneTimeline CurrentTimeline;

    public double GetCurrentTime() { return CurrentTimeline == null ? 0 : CurrentTimeline.GetCurrentTime(); }
}

public class BulletDataManager : MonoSingleton<BulletDataManager>
{
    public int CurrentTimePos;
}

public enum EFlowStatusType { None, Story, NOTIFICATION, BlackGuanyin, QTE }

public class FlowStatusLogic
{
    public EFlowStatusType StatusType;
}

public class GlobalManager : MonoSingleton<GlobalManager>
{
    public bool IsPaused;
    public FlowStatusLogic FlowStatus;
    public string StartMenuSceneName = "StartMenu";

    public FlowStatusLogic GetCurrentFlowStatusLogic() { return FlowStatus; }
}

public static class GlobalData
{
    public static int LastLevelID;
}

public static class Initiate
{
    public static bool IsFading;
}

public class DLCTotalInfo
{
    public bool ForceTimeLine;

    public bool NeedPlayForceTimeLine() { return ForceTimeLine; }
}

public class UnheardGameSaveData
{
    public DLCTotalInfo DLCTotalInfoIns = new DLCTotalInfo();
}

public class GameSaveManager : MonoSingleton<GameSaveManager>
{
    public bool DlcGame;
    public uint CurrentDlcID;
    public UnheardGameSaveData SaveData = new UnheardGameSaveData();

    public bool IsDlcGame() { return DlcGame; }
    public uint GetCurrentDlcID() { return CurrentDlcID; }
    public UnheardGameSaveData GetSaveData() { return SaveData; }
}

/// <summary>The game's text table; it holds whatever a test gives it, and a missing key reads as itself.</summary>
public class LocalizationManager : MonoSingleton<LocalizationManager>
{
    public readonly Dictionary<string, string> Texts = new Dictionary<string, string>();

    public string GetText(string key)
    {
        string text;
        return key != null && Texts.TryGetValue(key, out text) ? text : key;
    }
}

public class LocalizationUIText : MonoBehaviour
{
    public string key;

    public string GetText()
    {
        LocalizationManager manager = LocalizationManager.GetInstance;
        return manager == null ? key : manager.GetText(key);
    }
}

public class GameVideoManager : MonoSingleton<GameVideoManager>
{
    public bool m_bCreditVideo;

    public UnheardVideoPlay GetUnheardVideoPlay() { return GetComponentInChildren<UnheardVideoPlay>(true); }

    /// <summary>Sets the menu's own video playing or paused.</summary>
    public void ResetToPlay(bool play)
    {
        VideoPlayer video = GetComponent<VideoPlayer>();
        if (video == null) return;
        if (play) video.Play();
        else video.Pause();
    }
}

public class UnheardVideoPlay : MonoBehaviour
{
}

public class SubtitleUpdate : MonoBehaviour
{
}

/// <summary>
/// Stand-in for the platform's DLC ownership and store service, a billing service: it answers
/// unpaid. Nothing is owned, nothing installs and no purchase goes through; a store page that is
/// asked for is only recorded.
/// </summary>
public static class DlcOwnershipService
{
    public static readonly List<string> OpenedUrls = new List<string>();

    public static bool? IsDlcOwned(uint appId) { return false; }
    public static bool InstallDlc(uint appId) { return false; }
    public static bool PurchaseDlc(uint appId) { return false; }

    public static bool OpenOverlayUrl(string url)
    {
        OpenedUrls.Add(url);
        return true;
    }
}
