/*
 * Tests of subtitle narration, each run through the Game harness: a scene is built, narration is
 * put in a known state with the V key, frames are advanced with Press, and the lines spoken on
 * each press are compared with the expected ones. Narration stays as it was left for the rest of
 * the session, so every test that turns it on turns it off again before it ends.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static UnheardAccessibility.Tests.Game;

namespace UnheardAccessibility.Tests
{
    public class SubtitleTests
    {
        /// <summary>
        /// These are the announcements V's toggle is expected to speak when narration turns on and
        /// when it turns off, and Narration looks for them to learn the state.
        /// </summary>
        private const string On = "字幕朗读已开启", Off = "字幕朗读已关闭";

        /// <summary>Narration lasts the whole session, so a test sets it as it needs with V and clears it after.</summary>
        internal static void Narration(Game game, bool on)
        {
            // One press flips the state. If its announcement is not the wanted one, the state was
            // already right before the press, so a second press restores it: asking for off while
            // off gives On, then Off.
            if (!game.Press(KeyCode.V).Contains(on ? On : Off)) game.Press(KeyCode.V);
        }

        /// <summary>A text that the game marks as a subtitle, on a canvas.</summary>
        internal static TMP_Text Subtitle(Canvas canvas)
        {
            TMP_Text text = Add<TextMeshProUGUI>("Subtitle", canvas);
            // Adding SubtitleUpdate is what marks this text as a subtitle.
            text.gameObject.AddComponent<SubtitleUpdate>();
            return text;
        }

        [Fact]
        public void VTogglesNarrationWhichReadsEachNativeSubtitleOnce()
        {
            TMP_Text subtitle = null;
            UIRoot root = null;
            using (var game = new Game("Empty"))
            {
                // Built before the scene's first frame, whose scan finds subtitles already set.
                game.Load("Level1", () =>
                {
                    subtitle = Subtitle(Canvas());
                    // This second subtitle already holds text when the scene starts, so it is read
                    // as soon as narration turns on.
                    Text("旁白", subtitle.canvas).gameObject.AddComponent<SubtitleUpdate>();
                    root = Add<UIRoot>("UIRoot", subtitle.canvas);
                    // The UIRoot subtitle slot starts empty, and the first announcement shows it
                    // adds nothing.
                    root.SubtitleText = Text(string.Empty, root);
                });
                Narration(game, false);
                // Turning narration on speaks the announcement and then the subtitle already
                // showing.
                Assert.Equal(new[] { On, "旁白" }, game.Press(KeyCode.V));
                subtitle.SetText("<b>你好</b>\n  朋友");
                // Markup tags are dropped, and the line break with the spaces after it becomes a
                // single space.
                Assert.Equal(new[] { "你好 朋友" }, game.Press());
                // Setting the same text again yields nothing, so only the UIRoot subtitle is read
                // on the next press.
                subtitle.SetText("<b>你好</b>\n  朋友");
                root.SetSubtitle("再见");
                Assert.Equal(new[] { "再见" }, game.Press());
                // A press with no new text reads nothing, since each subtitle is read once.
                Assert.Empty(game.Press());
                Assert.Equal(new[] { Off }, game.Press(KeyCode.V));
                subtitle.SetText("没人读");
                // With narration off, new subtitle text is not spoken.
                Assert.Empty(game.Press());
            }
        }

        [Fact]
        public void DlcMovieCuesAreReadAtTheVideoFrameOnceEachAndAgainAfterASeekBack()
        {
            VideoPlayer video = null;
            using (var game = new Game("FreeDLCLevel1", () =>
            {
                GameSaveManager save = Add<GameSaveManager>("GameSaveManager");
                save.DlcGame = true;
                save.CurrentDlcID = 1065280u;
                video = Add<GameVideoManager>("GameVideoManager").gameObject.AddComponent<VideoPlayer>();
                video.url = "file:///Game/Unheard_Data/StreamingAssets_FREE_DLC/video/DLC_Level01_CN.webm";
                video.targetTexture = new RenderTexture();
                video.Play();
                MovieEstimationComponent movie = Add<MovieEstimationComponent>("Movie");
                // The movie is marked as started and shows this player's render texture, which
                // ties the cues to the player's time.
                movie.IsBeginPlay = true;
                movie.ImgForVideo = Add<RawImage>("Video", Canvas());
                movie.ImgForVideo.texture = video.targetTexture;
            }))
            {
                Narration(game, true);
                const string first = "自交易当天起，拿到过完整两块芯片的人依次是？", second = "我让龙哥安排我去跟你们交易。";
                video.time = 3.0;
                // At 3.0 s both cues are due, so both are read in order on one press.
                Assert.Equal(new[] { first, second }, game.Press());
                video.time = 3.1;
                // Moving forward without passing a new cue reads nothing.
                Assert.Empty(game.Press());
                video.time = 2.0;
                // Seeking back to 2.0 s lets the first cue be read again while the second is not
                // yet reached; the second follows once the time reaches 2.7 s.
                Assert.Equal(new[] { first }, game.Press());
                video.time = 2.7;
                Assert.Equal(new[] { second }, game.Press());
                Narration(game, false);
            }
        }

        [Fact]
        public void VTypedIntoASelectedInputFieldLeavesNarrationAsItIs()
        {
            InputField field = null;
            using (var game = new Game("Level1", () => field = Add<InputField>("Name", Canvas())))
            {
                Narration(game, false);
                EventSystem.current.SetSelectedGameObject(field.gameObject);
                // While a text field is selected, V is left to the field: narration does not
                // toggle and nothing is spoken.
                Assert.Empty(game.Press(KeyCode.V));
                EventSystem.current.SetSelectedGameObject(null);
                Assert.Equal(new[] { On }, game.Press(KeyCode.V));
                Narration(game, false);
            }
        }
    }
}
