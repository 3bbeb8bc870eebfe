/*
 * Maps a movie, identified by an integer and its file URL, to a fixed table of timed caption lines
 * for that clip. Each table is a private static array of Cue records, built once and sorted by
 * ascending Start. ForMovie is the only way in. It normalises the URL, matches it against known
 * path suffixes paired with specific integers, and hands back the matching array, or null when
 * nothing matches. The caller is expected to find cues by comparing its current play position with
 * each cue's Start and End. Cues often overlap in time, so several can apply at once.
 */
namespace UnheardAccessibility
{
    // Offline position→text cues for DLC cutscenes whose webm ships without subtitles of its own.
    // Timestamps are seconds on the movie player's play-time clock.
    internal static class DlcMovieSubtitleData
    {
        /// <summary>
        /// One caption line with the time window during which it applies. The fields are readonly
        /// and set only in the constructor, so a Cue cannot change after it is built. The
        /// constructor does not check that Start is below End or that either is non-negative; every
        /// shown entry happens to have Start &lt; End.
        /// </summary>
        internal sealed class Cue
        {
            internal readonly double Start;
            /// <summary>
            /// End is often later than the next cue's Start. In FatalOne, 1.5–3.2 overlaps
            /// 2.61–6.5, so at position 3.0 both windows contain the play time. Code that reads
            /// these tables must tolerate more than one active cue.
            /// </summary>
            internal readonly double End;
            internal readonly string Text;
            /// <summary>
            /// Arguments are stored as given, with no copying or validation, so a null text would
            /// be kept as null.
            /// </summary>
            internal Cue(double start, double end, string text)
            {
                Start = start;
                End = end;
                Text = text;
            }
        }

        /// <summary>
        /// Windows overlap, and a few cues start exactly where an earlier one ends: in FatalTwo,
        /// 51.5–53.5 is followed by 53.5–58.5. Whether position 53.5 shows one cue or both depends
        /// on how the consumer compares against the bounds.
        /// </summary>
        private static readonly Cue[] FatalOne = new[]
        {
            new Cue(1.5, 3.2, "自交易当天起，拿到过完整两块芯片的人依次是？"),
            new Cue(2.61, 6.5, "我让龙哥安排我去跟你们交易。"),
            new Cue(6.09, 10.5, "到时候，你直接抢芯片。"),
            new Cue(11.15, 14.5, "龙哥还说了。"),
            new Cue(12.43, 17.5, "那芯片不是两块么，得组合起来才能用。"),
            new Cue(15.78, 19.2, "让咱俩一人拿一块。"),
            new Cue(17.24, 21.0, "这不双保险么。"),
            new Cue(21.66, 27.0, "呵，我觉得傻子拿芯片一点也不保险。"),
            new Cue(25.42, 30.5, "你……你今天吃炸药了，这么冲。"),
            new Cue(27.92, 32.0, "我是为你好。"),
            new Cue(29.85, 36.0, "你平常就丢三落四的。万一弄丢了，你担得起这个责？"),
            new Cue(37.54, 40.0, "好……好吧，那也是。"),
            new Cue(39.68, 44.5, "我把芯片拿出来，然后坤哥这时候说，钱呢？"),
            new Cue(44.32, 48.0, "钱在这，你看！"),
            new Cue(46.99, 48.5, "什么！枪？"),
            new Cue(48.07, 51.0, "乖乖的把芯片给我。"),
            new Cue(50.67, 53.5, "别逼我开枪。"),
            new Cue(52.15, 57.0, "东西你拿走，我们只是小偷，放我们一条生路。"),
            new Cue(56.83, 63.0, "你那一块芯片拿出来吧。"),
            new Cue(60.54, 66.5, "当初在车上我们的约定是怎么说的？"),
            new Cue(64.72, 70.0, "芯片各拿一块，找到买家后一起赚钱。"),
            new Cue(69.78, 73.0, "你不会不记得了吧？"),
            new Cue(72.16, 78.0, "怎么就你记性好？"),
            new Cue(76.86, 81.2, "我现在觉得分一半太少了。"),
            new Cue(80.76, 82.5, "行不行啊？"),
            new Cue(82.36, 86.0, "我搜一下。"),
            new Cue(85.63, 89.0, "呵，芯片果然在他身上。"),
            new Cue(87.71, 92.0, "可以啊，两块芯片都在他这。"),
        };

        /// <summary>
        /// The timeline has long silent gaps, for example nothing between 19.0 and 34.29. A
        /// position inside such a gap matches no cue at all.
        /// </summary>
        private static readonly Cue[] FatalTwo = new[]
        {
            new Cue(1.5, 3.2, "经手过真枪的人依次是？"),
            new Cue(2.93, 6.5, "我光顾着给安楠枪，忘记给阿虎了。"),
            new Cue(11.12, 15.5, "这个3号柜子是空的。"),
            new Cue(13.34, 19.0, "你把衣服换下来，自己放上去就行了。"),
            new Cue(34.29, 41.0, "等等！动作再慢一点。慢慢的……把枪扔掉！"),
            new Cue(41.5, 45.0, "哼。"),
            new Cue(44.99, 49.0, "踢远一点。"),
            new Cue(51.5, 53.5, "唉？"),
            new Cue(53.5, 58.5, "我的枪呢？"),
            new Cue(56.5, 61.0, "靠，谁给我扔地上了。"),
            new Cue(64.0, 70.0, "哎呀，螳螂捕蝉，黄雀在后啊！"),
            new Cue(69.1, 72.5, "哈哈！谁给我那哈哈……"),
            new Cue(72.15, 74.5, "我才是黄雀！"),
        };

        /// <summary>
        /// Each string carries a speaker name and a voice credit ahead of the spoken line, so it is
        /// read out as one unit rather than split.
        /// </summary>
        private static readonly Cue[] GhostIntro = new[]
        {
            new Cue(3.44, 9.0, "小散，配音：逍遥散人。我咧个乖乖，又来一出谋杀人案？"),
            new Cue(9.5, 16.0, "67，配音：琉绮Ruki。船都没了，那我们不是彻底跑不了了？"),
            new Cue(17.58, 22.0, "十三姨，配音：十三三三。看来不是这个房子……整个时间都有问题了。"),
            new Cue(22.81, 29.0, "阿盐，配音：女王盐。这一轮倒是可以换个思路，好好想想。"),
            new Cue(28.32, 37.5, "阿怪，配音：怪异君。我们之前都在想如何打破这个循环，如果这次反过来，也许就能找出办法。"),
            new Cue(37.0, 43.5, "寅老大，配音：寅子。这问题关键是嘛？当初这家人是怎么死的！"),
            new Cue(43.94, 49.5, "路人，配音：A路人。为鬼魂找凶手？瞎胡搞么这不是！"),
            new Cue(50.1, 55.5, "草莓，配音：一果ichigo。不用看了，我全懂了。这就是这一家人的阴谋啊！"),
            new Cue(56.7, 60.5, "茄茄，配音：老番茄。无数巧合与命运交织的，最后的、唯一的、真相。"),
            new Cue(63.5, 65.0, "多位UP主和主播倾情献声，共同奉上中元节彩蛋。"),
        };

        /// <summary>
        /// Two strands of speech are interleaved, so overlap is heavy here. At 60.0 the windows
        /// 52.5–62.5, 57.97–62.5, 59.03–62.5 and 59.5–63.5 all contain the position, while
        /// 53.36–58.5 has already ended. Four cues share the End 62.5, so they all expire together
        /// at that point.
        /// </summary>
        private static readonly Cue[] GhostDiary = new[]
        {
            new Cue(1.26, 4.5, "诶爸，你看到我的杯子了吗？"),
            new Cue(4.38, 8.5, "是不是在这？"),
            new Cue(9.9, 13.0, "诶？忘这了……"),
            new Cue(16.59, 19.5, "我出去啦！"),
            new Cue(25.0, 30.0, "哎，知道你们瞒着我是好心……"),
            new Cue(28.72, 31.5, "但是，我还是得去看看阿武。"),
            new Cue(32.22, 34.0, "1999年8月15日。"),
            new Cue(34.5, 37.5, "舅妈！嘘！"),
            new Cue(34.93, 38.5, "根本没有人记得，今天是我的生日。"),
            new Cue(38.5, 41.5, "我爸把文件拿回来了。"),
            new Cue(39.62, 43.5, "不过我也不怪他们，他们一直在为我操劳。"),
            new Cue(43.69, 48.5, "我想是时候执行我的计划了。"),
            new Cue(47.0, 51.0, "啊……舅妈，你，你别哭！"),
            new Cue(47.79, 54.0, "自从7岁被医生确诊，我就活在了倒计时里。"),
            new Cue(52.5, 62.5, "移植是最后的治疗手段了，放手一搏吧。"),
            new Cue(53.36, 58.5, "爸爸到处奔波赚钱供我治病。"),
            new Cue(57.97, 62.5, "我们都会陪在冬冬身边！"),
            new Cue(59.03, 62.5, "妈妈在世界各地导游，也不忘帮我寻找治疗机会。"),
            new Cue(59.5, 63.5, "芊芊去把你妈和外公叫过来！"),
            new Cue(63.54, 69.0, "而姑父，即使再忙，也从没放弃研究我的病症。"),
            new Cue(70.84, 75.0, "我一个人的肝病，已经让全家人劳累奔波了10年。"),
            new Cue(76.59, 81.5, "而我只能呆在家中，眼睁睁地看着这一切，什么忙也帮不上。"),
            new Cue(77.5, 79.5, "嫂子。"),
            new Cue(79.5, 82.0, "阿武，回来啦……"),
            new Cue(83.16, 87.0, "我已经带给他们太多太多的麻烦了。"),
            new Cue(83.5, 88.0, "好久不见，爸……爸他还好吗？"),
            new Cue(87.82, 93.5, "表姐经常跟我讲，为了那些爱我的人，我必须坚持下去。"),
            new Cue(89.5, 94.0, "我们一直帮你瞒着他……等会儿你别说漏嘴了。"),
            new Cue(93.5, 97.0, "舅妈，我妈和外公都睡着啦！"),
            new Cue(95.96, 102.5, "小辈过生日，就不要惊动长辈了！让他们休息，咱们先开始吧！"),
            new Cue(104.41, 109.0, "刘武，快去和家人团聚吧，我们出来的时间有限，抓紧时间。"),
            new Cue(108.26, 113.0, "为他们坚持，这是我唯一的动力。"),
            new Cue(110.5, 114.0, "你赶紧藏起来，等会冬冬看见你就露馅。"),
            new Cue(113.29, 119.0, "但今天又被痛醒后，我突然意识到。"),
            new Cue(115.5, 118.5, "你蛋糕藏好啦？"),
            new Cue(119.1, 124.5, "如果我早一点离开，他们就不用那么操劳了吧。"),
            new Cue(119.5, 124.5, "放心他绝对找不到！"),
            new Cue(120.5, 125.0, "哎你怎么还在雕？这么丑！"),
            new Cue(125.5, 129.0, "你懂个屁！我刚学的手艺，能祈福保平安！"),
            new Cue(125.55, 128.5, "爸爸不用一个人在国外奔波，妈妈不用再操心流泪。"),
            new Cue(129.5, 137.5, "行啦行啦，赶紧进去吧！等会我们把冬冬带过来，等他开柜门，你再出来啊！"),
            new Cue(131.39, 134.5, "家人们也不用总牵挂我的病。"),
            new Cue(136.66, 138.0, "知道啦。"),
            new Cue(140.66, 145.5, "也许，这才是真正爱他们的方式。"),
            new Cue(143.5, 146.0, "嘿，这小子原来在厨房里！"),
            new Cue(147.88, 150.0, "关灯，关灯！"),
            new Cue(149.32, 151.5, "今天是生日，许三个愿。"),
            new Cue(151.5, 156.0, "蛋糕来了！大家都准备好了没有？"),
            new Cue(153.36, 158.5, "第一个愿望，希望这次睡下，不要再叫醒我。"),
            new Cue(157.5, 159.0, "等一下，我先把蜡烛点上！"),
            new Cue(160.04, 162.5, "第二个愿望，我爱的人们都能获得幸福。"),
            new Cue(160.5, 163.0, "好了，我们给冬冬送过去吧！"),
            new Cue(164.5, 167.0, "记得把他带到柜子前来啊，这儿闷得很！"),
            new Cue(165.86, 174.5, "第三个愿望，希望下辈子可以全家人一起过一个没有病痛的生日。"),
            new Cue(169.5, 171.0, "哎哟……好久没见他了！"),
            new Cue(172.5, 174.0, "冬冬肯定要开心坏了！"),
            new Cue(173.5, 175.5, "三。"),
            new Cue(174.22, 176.5, "二。"),
            new Cue(175.26, 177.0, "一。"),
        };

        /// <summary>
        /// This is the longest table, running past 520 seconds. It keeps the same ascending-Start
        /// order with frequent overlaps, for example 57.92–68.5 against 61.52–69.5.
        /// </summary>
        private static readonly Cue[] BlackOne = new[]
        {
            new Cue(2.5, 6.5, "我……我们导演现在暂时出去了。"),
            new Cue(6.8, 11.5, "那你谁啊，跟个大爷似的坐这儿。"),
            new Cue(10.04, 17.0, "我是副导的顾问，坐镇这个综艺的大师。"),
            new Cue(16.63, 24.5, "黑面观音正是区区在下。"),
            new Cue(20.66, 25.5, "这个综艺那就是我的同名综艺。"),
            new Cue(24.94, 32.5, "什么观音不观音，就神棍之一呗。"),
            new Cue(29.18, 33.0, "行了，等会儿导演回来跟他说一声，叫他来见我。"),
            new Cue(36.49, 39.0, "副导那边没起什么疑心。"),
            new Cue(40.5, 47.5, "二哥你这就放心吧！"),
            new Cue(43.18, 48.0, "我当年好歹跟黑面观音也相处过一段时间的。"),
            new Cue(46.79, 52.0, "副导演现在完全让我给，震住了。"),
            new Cue(52.66, 58.5, "那就好，但我这边打听到原来那个草包导演。"),
            new Cue(57.92, 68.5, "自己也安排了一个龙套混在选手堆里。"),
            new Cue(61.52, 69.5, "说到结尾会跳出来演黑面观音，大获全胜收走奖金。"),
            new Cue(69.8, 76.0, "这内定啊，这不玩猫腻吗，咱举报他去。"),
            new Cue(74.98, 81.5, "举报个毛线，举报给谁？"),
            new Cue(77.9, 82.0, "综艺节目有这种安排再正常不过了。"),
            new Cue(81.58, 86.5, "那我们把他做了？总不能眼睁睁看他把奖金拿走吧。"),
            new Cue(85.16, 94.0, "暂时不用，你去假装副导，通知他戏份取消了。我们能拿奖金就可以了。"),
            new Cue(93.23, 96.5, "啊？可是副导是女的呀！"),
            new Cue(96.69, 101.0, "傻呀你？一个剧组有好几个副导怎么了？"),
            new Cue(100.33, 105.0, "开机以后他没反应过来就行了。快去！"),
            new Cue(105.5, 109.5, "诶！您是？"),
            new Cue(111.92, 123.5, "我是我们剧组的第二执行副导演，哦不，第二执行导演。"),
            new Cue(118.8, 124.0, "过来通知你一声，导演对戏另有安排。"),
            new Cue(124.06, 130.0, "就是你最后那个黑面观音反转就不用演了。"),
            new Cue(130.6, 137.0, "我正在调查当年的案子，当时在场的人最近死的死失踪的失踪，非常蹊跷。"),
            new Cue(137.22, 144.0, "我们怀疑除了警方之外还有人在私自寻仇，特别是丁警官儿子嫌疑比较大。"),
            new Cue(143.97, 148.5, "其实今天也来了几个熟人。"),
            new Cue(146.46, 155.5, "我劝你，如果遇到什么奇怪的事或人，趁早告诉我，免得发生什么不可估量的后果。"),
            new Cue(155.08, 160.0, "这是肯定的！警民合作嘛！我懂我懂。"),
            new Cue(160.89, 169.5, "我收到风，好像当年的事走漏了风声，现在有人寻仇寻到这里来了。"),
            new Cue(168.39, 177.5, "我靠！这怎么办啊？咱要不别录了，咱们走吧，赚钱机会有的是。"),
            new Cue(177.59, 181.5, "瞧你那胆小的劲儿。"),
            new Cue(179.53, 189.5, "我们分头去摸摸其他人的底，只要没有真的黑面观音。"),
            new Cue(185.43, 190.5, "那我们就按原计划赚钱就行，没什么大不了的。"),
            new Cue(189.74, 192.0, "也行。"),
            new Cue(191.13, 202.5, "我是参赛选手，不方便出面。你只有副导见过，脸生，你去好一点。"),
            new Cue(199.8, 202.5, "啊？我去？"),
            new Cue(201.34, 210.0, "你就假扮一个发道具的，只要问问那四个人，需不需要准备什么道具啊配合啊。"),
            new Cue(209.58, 217.0, "说要道具的，就知道不是真有本事的人了。顺便看看有没有眼熟的，要小心点。"),
            new Cue(219.2, 223.0, "好好好，我是道具师啊！"),
            new Cue(221.39, 230.5, "我来问下你一会表演飞升的时候，需不需要什么道具方面的协助啊？"),
            new Cue(228.42, 235.0, "我需要一个人配合。要一个人假扮成我在这参加节目。"),
            new Cue(233.74, 240.0, "就是在摄像头前面，然后咧我就悄悄咧假扮成僵尸……"),
            new Cue(239.22, 244.0, "等，等会，你这是法术嘛？"),
            new Cue(244.38, 248.5, "哎呀，什么法术，都是骗人的。"),
            new Cue(247.28, 251.0, "好好好，好了，没事了。"),
            new Cue(250.54, 256.0, "哎，你不是说帮我准备道具吗？哎，你别走啊！"),
            new Cue(256.3, 260.0, "我找到了！"),
            new Cue(257.96, 268.0, "是那个龙套跟我说的，说是有个人到了以后就开始不停的问东问西找黑面观音。"),
            new Cue(266.98, 276.0, "我跑过去一看，妈的原来是当年丁警官的儿子！跟他死鬼老子长得一模一样。"),
            new Cue(276.86, 282.0, "丁警官儿子？那跟我们关系不大吧？"),
            new Cue(280.84, 289.0, "那可不一定。我听说稍微有点关系的都绕进去了，死的死亡的亡。"),
            new Cue(288.48, 293.0, "这个小丁怕是有目的来的，我们去会一会他。"),
            new Cue(292.84, 299.0, "你好你好，我也是今天的参赛选手之一。在下……"),
            new Cue(298.1, 301.0, "叶老二！尹小六！"),
            new Cue(300.62, 303.5, "你认得我们？"),
            new Cue(301.62, 306.5, "当年案件的卷宗，这二十多年来我不知道翻了多少遍。"),
            new Cue(306.16, 311.0, "所有涉案人员的脸，化成灰我都忘不了！"),
            new Cue(309.76, 318.0, "你冷静点啊小丁，你听我们说，其实当年……"),
            new Cue(316.53, 323.0, "别跟他废话，挡老子财路就给我去死。"),
            new Cue(327.0, 333.5, "二哥，你也太冲动了吧，你这干嘛呢？现在怎么办？"),
            new Cue(332.8, 339.0, "你躲着，别出声，把尸体藏好，我出去应付他。"),
            new Cue(341.24, 343.0, "丁在天？"),
            new Cue(344.68, 349.0, "不是，这位小哥，我是叶教授。"),
            new Cue(349.2, 355.0, "哦！赶紧去集合吧，丁在天呢？不在里面？"),
            new Cue(354.67, 359.0, "不在啊！里面就我一人。"),
            new Cue(358.74, 363.0, "你是丁在天吧？"),
            new Cue(363.5, 368.0, "啊……对！就是我。"),
            new Cue(367.96, 372.0, "那你赶紧的吧，还待在这儿干嘛？想不想拍了？"),
            new Cue(373.2, 379.0, "唉奇了怪了，人明明在里面，叶老二什么情况。"),
            new Cue(381.85, 387.0, "哎哟，副导。辛苦了辛苦了。怎么样？对这次拍摄有信心吗？"),
            new Cue(386.61, 392.0, "节目效果和内容我可以打保证绝对原汁原味还原当年！"),
            new Cue(392.03, 399.0, "当年发生什么我已经了如指掌了，我们剧组的顾问是当年案件的专家。"),
            new Cue(398.25, 401.0, "顾问？"),
            new Cue(400.22, 407.0, "关于这个嘛我不能透露太多，不过您想想这个综艺主角是谁？"),
            new Cue(406.49, 409.0, "黑面观音？"),
            new Cue(410.33, 413.0, "这可不是我说的啊。"),
            new Cue(412.85, 422.5, "副导，这个传说中的人物能不能带我去见见？我对当年的事也很好奇啊。"),
            new Cue(422.2, 430.0, "哎呀，刘总监您就不要为难我了。当年的事情我都知道了，您等一下看节目就行了。"),
            new Cue(430.64, 435.0, "那我就来问问你，当年……"),
            new Cue(435.1, 443.0, "副导，有怪莫怪。但是那个毕竟是我哥啊，我不帮忙瞒着真的说不过去。"),
            new Cue(442.3, 449.0, "但是冤有头债有主，有事你千万找他去，别找我……"),
            new Cue(450.12, 455.0, "诶？D仔，我找副导呢，要开机了，你看到副导了吗？"),
            new Cue(454.96, 457.0, "没……没有啊！这里就我一个！"),
            new Cue(456.98, 465.5, "哦！你一个人念叨啥呢？哎，这不是副导的鞋吗？她来过这？"),
            new Cue(464.44, 466.0, "没有！"),
            new Cue(465.3, 469.0, "那她扔一只鞋在这是什么意思？"),
            new Cue(468.4, 475.0, "你记错了吧。你没事干盯着副导的鞋干嘛，记这么清楚？"),
            new Cue(475.42, 480.0, "我才没盯着呢，那什么，我拿去问问。"),
            new Cue(481.5, 484.0, "没人知道你在这吧？"),
            new Cue(483.26, 489.5, "没有！我这不都用别人名号招摇撞骗吗！哪有用自己名啊！"),
            new Cue(489.3, 497.0, "那就好。不过我转念想了想，觉得你说得对，今天的破事儿太多了。"),
            new Cue(497.13, 503.0, "诸事不顺，还是别录了，先走，赚钱的机会大把。"),
            new Cue(503.28, 508.0, "哎呀二哥！你想通了就好了！你想通了就好了！"),
            new Cue(507.95, 517.5, "嗯，从正门出去太显眼，咱们就从地道走吧。"),
            new Cue(513.51, 518.0, "之前叫你挖通它，弄得怎么样了？"),
            new Cue(517.16, 521.0, "都弄好了，你看！"),
            new Cue(521.11, 525.0, "嗯好，你先下去吧！"),
        };

        /// <summary>
        /// The last entry ends at 171.0. Play time beyond the final End matches nothing, and no cue
        /// marks the end of the clip.
        /// </summary>
        private static readonly Cue[] BlackTwo = new[]
        {
            new Cue(0.8, 7.5, "二哥，我真的不明白。为什么会叫我们来偷赵五的尸体啊？！"),
            new Cue(7.39, 13.0, "闭嘴，跟你说了少废话。我们只管收钱办事！"),
            new Cue(15.88, 22.5, "这还真有个洞啊，咱们怎么就没发现呢？这谁挖的啊？"),
            new Cue(20.32, 27.0, "他妈的，瞎捉摸什么呢你，快把尸体扔进去！"),
            new Cue(30.97, 33.0, "行了，二哥！"),
            new Cue(33.07, 37.0, "李医生，轮椅借我用一下。"),
            new Cue(39.24, 47.0, "刘警官，你真的要听我解释！赵五的死跟我无关啊，他上吊的时候我真的就是恰好路过。"),
            new Cue(48.18, 51.0, "不是知情不报！"),
            new Cue(54.39, 58.0, "这是……郑百万？！"),
            new Cue(60.0, 65.0, "手续方面要怎么改不用我教你吧？"),
            new Cue(65.12, 66.0, "不用不用……"),
            new Cue(68.0, 75.5, "哎哟……我肚子疼。人呢？救人啊！疼死我了！"),
            new Cue(74.5, 78.0, "好了，别吵了，带你去医务室看看。"),
            new Cue(79.87, 84.0, "行了，没人看见了，别再演了。"),
            new Cue(84.99, 95.0, "那什么，刘警官，真让我出去？为啥呀？是哪个大善人要帮我呀？"),
            new Cue(94.42, 101.0, "废话不要多，在这儿安静的等着，剩下的事自己出去了再问吧。"),
            new Cue(101.2, 105.0, "哦。谢谢刘警官。"),
            new Cue(107.49, 111.0, "这……人就放我这儿了？接下来呢？"),
            new Cue(112.25, 118.0, "我也不知道，我收到的信只说了这么多。"),
            new Cue(118.34, 123.5, "李医生，这两位是殡仪馆那边过来收尸体的。"),
            new Cue(122.32, 129.0, "两位，这边请。丁警官麻烦这边签字，司机师傅也签一下。"),
            new Cue(137.8, 141.0, "你！你干嘛？你是谁？"),
            new Cue(141.82, 146.0, "时间紧张，不该问的别问！快点。"),
            new Cue(149.32, 153.0, "你坐他的位置。看什么看，赶紧换衣服。"),
            new Cue(152.26, 155.0, "这到底怎么回事？你们……"),
            new Cue(154.58, 158.0, "手续改好了吧？"),
            new Cue(156.72, 160.0, "都……都弄好了。"),
            new Cue(159.2, 164.0, "警官，给，这是丁警官签字的移交手续。"),
            new Cue(164.89, 171.0, "死者是郑百万，行，检查过了，没有错。走吧！"),
        };

        /// <summary>
        /// The result is the shared static array itself, not a new one, so every call for the same
        /// clip returns the same instance. The checks run in order and the first match wins.
        /// Because each check pairs an integer with a folder-qualified suffix, the same file name
        /// DLC_Level01_CN.webm under three different folders resolves to three different tables.
        /// </summary>
        internal static Cue[] ForMovie(int app, string url)
        {
            // An empty or null URL returns null immediately, before Replace could be called on a
            // null string.
            if (string.IsNullOrEmpty(url)) return null;
            // Backslashes are turned into forward slashes so that Windows-style paths can match
            // the forward-slash suffixes below. For example,
            // C:\x\StreamingAssets_2ND_DLC\video\DLC_Level01_CN.webm becomes
            // C:/x/StreamingAssets_2ND_DLC/video/DLC_Level01_CN.webm.
            var path = url.Replace('\\', '/');
            // The match uses EndsWith, so any install root before the suffix is accepted. The
            // leading slash in the suffix means a bare relative path beginning directly with
            // StreamingAssets_FREE_DLC will not match. OrdinalIgnoreCase lets differences in
            // letter case in folder or file names still match.
            if (app == FatalScriptStoryHandler.FatalId && path.EndsWith("/StreamingAssets_FREE_DLC/video/DLC_Level01_CN.webm", System.StringComparison.OrdinalIgnoreCase)) return FatalOne;
            if (app == FatalScriptStoryHandler.FatalId && path.EndsWith("/StreamingAssets_FREE_DLC/video/DLC_Level02_CN.webm", System.StringComparison.OrdinalIgnoreCase)) return FatalTwo;
            // The integer must match as well as the path. The same normalised path given with a
            // different integer falls through to the next checks, and finally to null.
            if (app == 1123960 && path.EndsWith("/StreamingAssets_2ND_DLC/video/SecondDLCTitle_Cn.webm", System.StringComparison.OrdinalIgnoreCase)) return GhostIntro;
            if (app == 1123960 && path.EndsWith("/StreamingAssets_2ND_DLC/video/DLC_Level01_CN.webm", System.StringComparison.OrdinalIgnoreCase)) return GhostDiary;
            // The 3RD folder name in this suffix is what separates this DLC_Level01_CN.webm from
            // the FREE and 2ND ones with the same file name.
            if (app == 1205600 && path.EndsWith("/StreamingAssets_3RD_DLC/video/DLC_Level01_CN.webm", System.StringComparison.OrdinalIgnoreCase)) return BlackOne;
            if (app == 1205600 && path.EndsWith("/StreamingAssets_3RD_DLC/video/DLC_Level02_CN.webm", System.StringComparison.OrdinalIgnoreCase)) return BlackTwo;
            // Null means no table exists for this clip. The caller must treat null as having no
            // captions rather than as an empty array.
            return null;
        }
    }
}
