using System;
using System.Collections.Generic;

namespace Obratia.Outrun.Ico.ConfigurationLibrary
{
    /// <summary>
    /// A titled, expandable or plain group of options and child groups, as the gui XML lays them
    /// out.
    /// </summary>
    public class OptionGroup
    {
        /// <summary>
        /// Named as in the gui XML, which is parsed into this enum by name.
        /// </summary>
        public enum OptionGroupTypes { Group, TitledGroup, Expander }

        private String id;
        private String title;
        private OptionGroupTypes type = OptionGroupTypes.Group;
        private String parentId;
        private List<OptionGroup> childGroups = new List<OptionGroup>();
        private List<Option> options = new List<Option>();

        public String Id
        {
            get { return id; }
            set { id = value; }
        }

        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        public OptionGroupTypes Type
        {
            get { return type; }
            set { type = value; }
        }

        public String ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }

        public List<OptionGroup> ChildGroups
        {
            get { return childGroups; }
        }

        public List<Option> Options
        {
            get { return options; }
        }

        public void AddChildGroup(OptionGroup childGroup)
        {
            childGroup.ParentId = Id;
            childGroups.Add(childGroup);
        }
    }
}
