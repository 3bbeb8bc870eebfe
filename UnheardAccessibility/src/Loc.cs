/*
 * Keeps every phrase the mod speaks in one table from key to Chinese text, built on the first Get
 * or by Initialize. Most entries are written out by hand, while room names for three maps and ten
 * ending places are generated by loops, so their keys carry numbers. Get looks a key up and fills
 * the numbered placeholders with string.Format under the invariant culture, but only when
 * arguments are passed. Callers such as the menu handlers pass a key and values and speak the
 * returned string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnheardAccessibility
{
    // The mod's own spoken strings, in Chinese. A key without text is spoken as the key itself,
    // so a missing entry is heard and can be fixed.
    internal static class Loc
    {
        /// <summary>
        /// Null until the first Initialize, which replaces the whole table rather than editing it;
        /// Get checks for null and builds it on demand.
        /// </summary>
        private static Dictionary<string, string> _texts;

        /// <summary>
        /// Builds the table anew each time, so calling it again (every Awake) changes nothing.
        /// </summary>
        internal static void Initialize()
        {
            // Entries use indexer syntax, so a key written twice keeps its last text instead of
            // throwing. Placeholders such as {0} and {1} follow the order of Get's arguments:
            // playback_time with 3 and 25 becomes 3分25秒. Entries that are only {0}, such as
            // native_subtitle, pass a given text through, so a caller can speak the game's own
            // text through the same call.
            var texts = new Dictionary<string, string>
            {
                // Global keys and focus.
                ["help_v2"] = "F1：帮助。F2：重读当前焦点。F12：开关调试日志。V：开关字幕朗读。" +
                    "空格：播放、暂停或继续剧情，Shift加空格：重播本章。" +
                    "左右方向键：后退或前进5秒，按住Ctrl为10秒。" +
                    "P：报读播放位置，Ctrl加P：跳转到输入的时间。" +
                    "1、2、3：房间、人物、问题列表。G、H：快速选择房间、人物，输入数字按编号选择。" +
                    "上下方向键：移动，Home、End：第一项、最后一项，回车：激活，退格：返回，Delete：清除答案。",
                ["focus_empty"] = "当前没有焦点",
                ["debug_on"] = "调试日志已开启",
                ["debug_off"] = "调试日志已关闭",
                ["subtitles_on"] = "字幕朗读已开启",
                ["subtitles_off"] = "字幕朗读已关闭",
                ["native_subtitle"] = "{0}",
                ["back"] = "返回",
                ["name_back"] = "返回地图",
                ["submit"] = "提交",
                ["disabled"] = "不可用",
                ["activated"] = "已激活：{0}",
                ["press_to_interact"] = "按回车键操作",
                ["selection_success"] = "已选择{0}",
                ["selected_state"] = "已选中",
                ["not_selected_state"] = "未选中",
                ["dlc_new_game_warning"] = "开始新游戏会从头开始这个DLC，当前进度可能被覆盖。确定要继续吗？",

                // Story playback and time jump.
                ["playback_time"] = "{0}分{1}秒",
                ["playback_position"] = "当前{0}，总长{1}",
                ["replay_not_started"] = "章节重播未能开始",
                ["time_jump_title"] = "跳转时间",
                ["time_jump_label"] = "输入时间：秒数，或 分.秒（例如 3.25）",
                ["time_jump_cancelled"] = "已取消时间跳转",
                ["time_jump_open_failed"] = "无法打开时间跳转窗口",
                ["time_jump_invalid"] = "时间格式无效，请输入秒数或 分.秒",
                ["time_jump_unavailable"] = "现在无法跳转时间",
                ["time_jump_range"] = "时间超出剧情长度",

                // Chapter titles of the main story.
                ["chapter_title_twins"] = "章节标题：双胞胎",
                ["chapter_title_gallery"] = "章节标题：画廊",
                ["chapter_title_raven"] = "章节标题：渡鸦",
                ["chapter_title_theater"] = "章节标题：剧院",
                ["chapter_title_hospital"] = "章节标题：医院",

                // Main story opening.
                ["main_movie_status"] = "开场影片：{0}",
                ["main_movie_playing"] = "播放中",
                ["main_movie_paused"] = "已暂停",
                ["main_movie_preparing"] = "准备中",
                ["main_movie_transition"] = "正在切换",
                ["main_movie_skip"] = "跳过影片",
                ["main_movie_failed"] = "无法执行影片操作",

                // Investigation lists and quick navigation.
                ["list_rooms"] = "房间列表",
                ["list_people"] = "人物列表",
                ["list_questions"] = "问题列表",
                ["list_empty"] = "列表为空",
                ["question"] = "问题：{0}",
                ["quick_scope"] = "范围：{0}",
                ["quick_scope_hint"] = "按左右方向键或回车切换范围",
                ["quick_all"] = "全部人物",
                ["quick_here"] = "当前房间的人物",
                ["quick_unmarked"] = "未标记的人物",
                ["quick_empty"] = "没有可选的项目",
                ["quick_number_clear"] = "编号已清除",
                ["quick_number_missing"] = "没有编号{0}",
                ["quick_room_help"] = "快速选择房间。输入数字按编号选择，上下方向键移动，回车前往，退格返回地图。",
                ["quick_people_help"] = "快速选择人物。左右方向键切换范围，输入数字按编号选择，上下方向键移动，回车选择，退格返回地图。",

                // DLC answers, shared.
                ["answer_selected_state"] = "已选择：{0}",
                ["answer_not_selected_state"] = "未选择",
                ["dlc_answer_selection_cleared"] = "已清除{0}的选择",
                ["clear_failed"] = "无法清除选择",

                // Credits.
                ["ghost_credit_text"] = "{0}",
                ["ghost_credit_skip"] = "跳过制作人员名单",
                ["ending_credit_failed"] = "制作人员名单无法操作",

                // Fatal Script DLC.
                ["fatal_movie_status"] = "影片：{0}",
                ["fatal_wrap_status"] = "剧情：{0}",
                ["fatal_story_preparing"] = "准备中",
                ["fatal_story_playing"] = "播放中",
                ["fatal_story_paused"] = "已暂停",
                ["fatal_story_transition"] = "正在切换",
                ["fatal_movie_skip"] = "跳过影片",
                ["fatal_story_failed"] = "无法执行剧情操作",
                ["fatal_second_investigation"] = "第二次调查开始：{0}个房间，{1}个人物",
                ["fatal_answer_slot"] = "{0}，{1}",
                ["fatal_pair_actor"] = "第{0}组，演员",
                ["fatal_pair_role"] = "第{0}组，角色",
                ["fatal_sequence_person"] = "第{0}个人物",
                ["fatal_add_slot"] = "在{0}后添加一格",
                ["fatal_delete_slot"] = "删除{0}",
                ["fatal_answer_failed"] = "无法执行答题操作",

                // Ghost Festival DLC.
                ["ghost_movie_status"] = "影片：{0}",
                ["ghost_movie_playing"] = "播放中",
                ["ghost_movie_paused"] = "已暂停",
                ["ghost_movie_skip"] = "跳过影片",
                ["ghost_story_status"] = "剧情自动播放中",
                ["ghost_action_failed"] = "无法执行该操作",
                ["ghost_intro_title"] = "片头字卡：标题",
                ["ghost_intro_legend"] = "片头字卡：传说",
                ["ghost_intro_poem"] = "片头字卡：诗",
                ["ghost_ending_festival"] = "结尾字卡：节日",
                ["ghost_ending_pardon"] = "结尾字卡：赦免",
                ["ghost_ending_reunion"] = "结尾字卡：团聚",
                ["ghost_ending_family"] = "结尾字卡：家人",
                ["ghost_answer_frame"] = "{0}，{1}",
                ["ghost_answer_position"] = "第{0}格",
                ["ghost_answer_single_person_slot"] = "答案人物",

                // Black Guanyin DLC.
                ["black_movie_status"] = "影片：{0}",
                ["black_movie_playing"] = "播放中",
                ["black_movie_paused"] = "已暂停",
                ["black_movie_skip"] = "跳过影片",
                ["black_action_failed"] = "无法执行该操作",
                ["black_archive_latest"] = "字卡：最新档案",
                ["black_archive_002"] = "字卡：档案002",
                ["black_archive_001"] = "字卡：档案001",
                ["black_archive_000"] = "字卡：档案000",
                ["black_intro_title"] = "片头字卡：标题",
                ["black_answer_slot"] = "{0}，{1}",
                ["black_answer_person_slot"] = "第{0}个人物",
                ["black_answer_single_person_slot"] = "答案人物",
                ["black_answer_quantity_slot"] = "数量",
                ["black_answer_add_slot"] = "在{0}后添加一格",
                ["black_answer_delete_slot"] = "删除{0}",
                ["black_answer_choose_person"] = "人物：{0}",
                ["black_answer_failed"] = "无法执行答题操作",
                ["black_ending_question"] = "第{0}题，共{1}题。{2}，{3}。{4}",

                // Start screens and menus.
                ["start_menu"] = "开始菜单。{0}",
                ["start_menu_returned"] = "已回到开始菜单",
                ["start_disclaimer"] = "{0}。按回车继续",
                ["start_action_failed"] = "无法执行这个操作",
                ["ui_action_failed"] = "无法执行这个操作",
                ["ui_toggle"] = "{0}：{1}",
                ["ui_on"] = "开",
                ["ui_off"] = "关",
                ["ui_slider"] = "{0}：百分之{1}",
                ["ui_dropdown"] = "{0}：{1}",
                ["dlc_download"] = "下载或购买DLC",
                ["dlc_installing"] = "正在安装DLC",
                ["dlc_store_opened"] = "已打开DLC的安装页面",
                ["dlc_purchase_opened"] = "已打开DLC的购买页面",
                ["dlc_download_failed"] = "无法下载或购买DLC",

                // The investigation.
                ["room_number"] = "房间{0}",
                ["room_item"] = "{0}，{1}人",
                ["room_current"] = "{0}，{1}人，当前位置",
                ["room_numbered"] = "{0}号，{1}",
                ["room_entered"] = "已前往{0}",
                ["room_move_failed"] = "无法前往{0}",
                ["room_unknown"] = "位置不明",
                ["person_number"] = "人物{0}",
                ["person_item"] = "{0}，在{1}",
                ["person_followed"] = "{0}，在{1}，正在跟随",
                ["follow_started"] = "开始跟随{0}",
                ["follow_stopped"] = "停止跟随{0}",
                ["answer_slot_name"] = "第{0}个答案",
                ["answer_slot"] = "{0}：{1}",
                ["name_numbered"] = "{0}号，{1}",
                ["game_action_failed"] = "无法执行这个操作",
                ["fatal_new_game_started"] = "DLC新游戏已开始",

                // Ending credits.
                ["ghost_credit_empty"] = "制作人员名单",
                ["main_credits_opening"] = "片尾开始",
                ["main_credits_rolling"] = "制作人员名单滚动中",
                ["main_credits_waiting"] = "片尾视频准备中",
            };

            // Room names of the three chapter maps (BlackGuanyinHandler.GetRoomName).
            int[] roomCounts = { 19, 17, 12 };
            // Maps and rooms count from 1, giving 19, 17 and 12 keys, 48 in all; map 2, room 5
            // becomes key black_map_2_room_5 with text 地图2，房间5. A map or room past these counts
            // has no entry, so Get speaks its raw key. Because the indexer is used, a generated
            // key would overwrite a written one of the same name.
            for (int map = 1; map <= roomCounts.Length; map++)
                for (int room = 1; room <= roomCounts[map - 1]; room++)
                    texts["black_map_" + map + "_room_" + room] = "地图" + map + "，房间" + room;

            // Ending places, keyed by the question index counted from 0.
            for (int i = 0; i < 10; i++)
                texts["black_ending_place_" + i] = "第" + (i + 1) + "处地点";

            // Assigned only after every entry, the ten ending places included, is in place, so Get
            // never sees a half-built table. The ending places count 0 to 9 in the key but 1 to 10
            // in the spoken text: black_ending_place_0 is read as 第1处地点.
            _texts = texts;
        }

        /// <summary>
        /// A missing key comes back unchanged and any arguments are dropped, so Get("no_such_key",
        /// 5) gives no_such_key.
        /// </summary>
        internal static string Get(string key, params object[] args)
        {
            // Builds the table lazily, so a call made before Initialize still finds its text.
            if (_texts == null) Initialize();
            if (!_texts.TryGetValue(key, out string text)) return key;
            // With no arguments the text is returned as written and its braces are not parsed.
            // With arguments, the invariant culture keeps numbers free of local separators, so
            // 3.25 stays 3.25. A placeholder numbered past the arguments given makes string.Format
            // throw a FormatException; black_ending_question, for one, needs five arguments, {0}
            // to {4}.
            return args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
        }
    }
}
