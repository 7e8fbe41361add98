//项目模板数据中，记录了任务信息，此类读取该数据

using System;
using System.Collections.Generic;

using mmo;

namespace FenvaLia
{
    public class QuestInfo
    {
        public int questId;
        public int questType;		//任务类型（0=成就，1=日程，2=活动，3=主线）
        public string questName;
        public string desc;			//任务描述
        public int levelLimit;		//接取等级
        public int prevQuestId;		//前置任务编号
        public int questThreadId;	//任务线编号（方便分类）
        public int nextQuestId;		//下一任务编号
        public int targetType;		//任务目标类型（0=级别，1=购买，2=升级等级，3=强化等级，4=打通关卡）
        public int targetValue;		//任务目标值(等级或关卡编号)
        public int targetParam;
        public string icon;			//图标物品编号
        public TimeSpan timeBegin;	//起始时间
        public TimeSpan timeEnd;	//结束时间
        public int enableBegin;		//起效日期
        public int enableEnd;		//失效日期
        public int vipVisible;		//VIP等级可见
        public int linkUI;			//UI链接
        public string linkParam;	//UI链接地址（整数）
        public int sortRate;		//界面显示排列顺序（用于调整排序，值越小则排序越靠前）

        //下面是任务奖励
        public ItemData iconData = new ItemData();
        public ItemData awardItem = new ItemData();		//奖励物品（ 60103=金币，60104=钻石）
        public ItemData awardItem1 = new ItemData();	//奖励物品2
        public List<int> weekDay = new List<int>();		//可用于完成任务的星期索引（0=周一,1=周二,2=周三,3周四,4周五,5周六,6周日）

        public static Dictionary<int, QuestInfo> table;
        private static char[] trimChar = new []{'"'};

        //关于主线数据的缓存
        public static List<int> mainQuests = new List<int>();
        //关于任务线数据（其中第一元素为questtype取值，共0、1两种取值）
        public static Dictionary<int, List<int>>[] threadTable;
        private static int threadId = 1;  //任务线的编号生成

        /// <summary>
        /// Builds one QuestInfo per data row from fixed-position columns; the thread bookkeeping
        /// runs right after the first four columns and before table.Add.
        /// </summary>
        static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;		//表格标题行，无需解析
            int p = 0;
            var q = new QuestInfo();
            q.questId = System.Convert.ToInt32(fields[p++]);
            q.questName = fields[p++].Trim(trimChar);
            q.questType = System.Convert.ToInt32(fields[p++]);
            q.prevQuestId = System.Convert.ToInt32(fields[p++]);
            //缓存表
            if (q.questType == 3)
            {
                mainQuests.Add(q.questId);      //对于主线，仅需缓存id
            }
            else if (q.questType < 2)
            {
                // A quest with no prerequisite starts a new thread, and threadId keeps counting
                // across rows. For example, two root quests get threads 1 and 2, whatever their
                // type.
                if (q.prevQuestId == 0)		//该任务无前置任务
                {
                    q.questThreadId = threadId++;
                    // The dictionary for a type is created when the first root quest of that type
                    // appears.
                    if (null == threadTable[q.questType])
                        threadTable[q.questType] = new Dictionary<int, List<int>>();
                    threadTable[q.questType].Add(q.questThreadId, new List<int>());
                }
                else
                {
                    // The prerequisite must appear on an earlier row, because table only holds
                    // rows already parsed; otherwise the lookup throws KeyNotFoundException. The
                    // quest joins its predecessor's thread, and that thread must belong to the
                    // same type for the Add below to find it.
                    var prev = table[q.prevQuestId];
                    prev.nextQuestId = q.questId;
                    q.questThreadId = prev.questThreadId;
                }
                // Ids are appended in file order, so a chain A→B→C gives that thread the list [A,
                // B, C].
                threadTable[q.questType][q.questThreadId].Add(q.questId);
            }
            q.levelLimit = System.Convert.ToInt32(fields[p++]);
            q.targetType = System.Convert.ToInt32(fields[p++]);
            q.targetValue = System.Convert.ToInt32(fields[p++]);
            q.targetParam = System.Convert.ToInt32(fields[p++]);
            q.linkUI = System.Convert.ToInt32(fields[p++]);
            q.linkParam = fields[p++];
            q.icon = fields[p++];
            q.desc = fields[p++].Trim(trimChar);

            q.awardItem.itemId = System.Convert.ToInt32(fields[p++]);
            q.awardItem.count = System.Convert.ToInt32(fields[p++]);
            q.awardItem1.itemId = System.Convert.ToInt32(fields[p++]);
            q.awardItem1.count = System.Convert.ToInt32(fields[p++]);

            // Weekday indexes may be separated by ASCII or full-width commas and wrapped in
            // quotes; empty pieces are removed, so an empty cell gives no weekdays, while "0,2,4"
            // gives [0, 2, 4].
            var weekday = fields[p++].Split(new[] { ',', '，', '"' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var s in weekday)
                q.weekDay.Add(System.Convert.ToInt32(s));

            q.timeBegin = ParseTime(fields[p++]);
            q.timeEnd = ParseTime(fields[p++]);
            q.enableBegin = System.Convert.ToInt32(fields[p++]);
            q.enableEnd = System.Convert.ToInt32(fields[p++]);
            q.sortRate = System.Convert.ToInt32(fields[p++]);

            // Dictionary.Add throws on a repeated questId.
            table.Add(q.questId, q);

            //对任务图标进行定制
            var items = q.icon.Split('/');
            var iconId = System.Convert.ToInt32(items[0]);
            q.iconData.itemId = iconId;
            if (ItemInfo.IsHero(iconId))
            {
                var color = System.Convert.ToInt32(items[1]);
                q.iconData.count = HeroInfo.Color2Quality(color);
            }
        }

        /// <summary>
        /// The cell is read as an HHMMSS integer: 93000 gives 9:30:00, and 235959 gives 23:59:59.
        /// </summary>
        private static TimeSpan ParseTime(string str)
        {
            var val = System.Convert.ToInt32(str);
            return new TimeSpan(val / 10000, val / 100 % 100, val % 100);
        }

        /// <summary>
        /// The cell is read as a yyyymmdd integer, split by division and modulo in the same way as
        /// ParseTime.
        /// </summary>
        private static DateTime ParseDate(string str)
        {
            var val = System.Convert.ToInt32(str);
            return new DateTime(val / 10000, val / 100 % 100, val % 100);
        }

        public static bool Load(string res)
        {
            // Both tables are rebuilt before parsing because ParseInfo fills them directly, and it
            // indexes threadTable by questType, which leaves room only for 0 and 1.
            table = new Dictionary<int, QuestInfo>();
            threadTable = new Dictionary<int, List<int>>[] { null, null };  //留出type=0、type=1位置
            var content = StaticData.LoadContent(res);
            if (null == content) return false;
            var ret = TableReader.Parse(content, ParseInfo);

            Console.WriteLine("MainQuestCount={0}", mainQuests.Count);
            Console.WriteLine("Type0QuestThreadCount={0}", threadTable[0].Count);
            Console.WriteLine("Type1QuestThreadCount={0}", threadTable[1].Count);

            // Success means that Parse reported a positive count, not that every row parsed.
            return (ret > 0);
        }

        /// <summary>
        /// Both ends are inclusive, and TimeOfDay keeps fractions of a second. With a 9:30:00 to
        /// 18:00:00 window, 18:00:00 passes but 18:00:00.5 fails, and a window whose begin is after
        /// its end matches no time.
        /// </summary>
        public bool CanFinishAtTime(DateTime dt)
        {
            return dt.TimeOfDay >= timeBegin && dt.TimeOfDay <= timeEnd;
        }
    }
}
