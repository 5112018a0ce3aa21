/*
 * Library tree items: a building block wraps a data-model task and takes its display name and node
 * type from it, while a folder only keeps its own name. Setting Task copies the task's Type into
 * NodeType, so the two stay aligned unless NodeType is set afterwards.
 */
using System;
using System.Threading.Tasks;
using Obratia.Ico.DataModel;
using static Obratia.Ico.Editor.GraphNode;

namespace Obratia.Ico.Library.ViewModel
{
    public class BuildingBlock : LibraryItem
    {
        NodeTypes nodeType;
        Obratia.Ico.DataModel.Task task;
        public NodeTypes NodeType
        {
            get
            {
                return nodeType;
            }
            set
            {
                nodeType = value;
            }
        }

        public Obratia.Ico.DataModel.Task Task
        {
            get
            {
                return task;
            }
            set
            {
                task = value;
                // A null task leaves NodeType untouched, which lets the task-less subclass pass
                // null to the constructor and set its node type itself.
                if (task != null)
                    NodeType = task.Type;
            }
        }

        public BuildingBlock(Obratia.Ico.DataModel.Task task)
        {
            Task = task;
        }

        public override string Name 
        {
            get 
            {
                return Task.Description;
            }
            set
            {
                Task.Description = value;
            }
        }
    }
    
    public class LibraryFolder : LibraryItem
    {
        string name = "folder";
        public override string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
    }
}
