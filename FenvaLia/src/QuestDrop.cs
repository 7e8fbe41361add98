//项目模板数据中，记录了任务掉落信息，此类读取该数据

using mmo;

namespace FenvaLia
{
    public class QuestDrop
    {
        public int questId;   //兑换任务编号
        public int stageId;   //本任务开通关后，方可开启兑换功能
        public ItemData item = new ItemData();  //兑换物品
        public int rate;      //每日刷新概率

        /// <summary>
        /// Returns false only when StaticData has no content for res; otherwise the result depends
        /// on TableReader.Parse returning a positive value, and each row is handed to ParseInfo.
        /// </summary>
        public static bool Load(string res)
        {
            var content = StaticData.LoadContent(res);
            if (null == content) return false;
            return TableReader.Parse(content, ParseInfo) > 0;
        }

        private static void ParseInfo(int lineIdx, string[] fields)
        {
            if (lineIdx == 0) return;		//表格标题行，无需解析
            var p = 0;
            var q = new QuestDrop();
            // Columns are read in a fixed order (quest, stage, item id, item count, rate), with p
            // advancing once per column; a non-numeric cell makes Convert.ToInt32 throw.
            q.questId = System.Convert.ToInt32(fields[p++]);
            q.stageId = System.Convert.ToInt32(fields[p++]);
            q.item.itemId = System.Convert.ToInt32(fields[p++]);
            q.item.count = System.Convert.ToInt32(fields[p++]);
            q.rate = System.Convert.ToInt32(fields[p++]);
            //关联通关数据
            if (StageInfo.table.ContainsKey(q.stageId))
            {
                var stage = StageInfo.table[q.stageId];
                if (null != stage) stage.questDrop.Add(q);
            }
        }
    }
}
