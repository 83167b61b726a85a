/*
 * Builds the one-click check page's tabs from the check data file when the shared instance is
 * created. Each group name becomes a tab, and each project name in that group becomes a CheckItem.
 * The list is never reloaded after that.
 */
using ClientTool.Modules;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ClientTool.Data
{
    /// <summary>
    /// 一键体检页的分组，来自 CheckData.json
    /// </summary>
    public class ItemCheckInit
    {
        public static readonly ItemCheckInit Instance = new ItemCheckInit();

        public List<CheckItemGroup> ItemChecks { get; } = new List<CheckItemGroup>();

        private ItemCheckInit()
        {
            // This new DateManager reads the file again. A missing or unreadable file produces no
            // tabs.
            foreach (KeyValuePair<string, List<string>> group in new DateManager().checkGroups)
            {
                ItemChecks.Add(new CheckItemGroup { Name = group.Key, CheckItems = new ObservableCollection<CheckItem>(group.Value.Select(name => new CheckItem { ItemName = name })) });
            }
        }
    }

    /// <summary>
    /// 一个分组（标签页），标题为 ToString()
    /// </summary>
    public class CheckItemGroup
    {
        public string Name { get; set; }
        public ObservableCollection<CheckItem> CheckItems { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
