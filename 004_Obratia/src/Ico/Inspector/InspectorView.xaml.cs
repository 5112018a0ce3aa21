
/*
 * Gives inspector view models a DataObjectCopy slot that only subclasses can set, and an
 * overridable UpdateDataObjectCopy hook whose base version does nothing.
 */
namespace Obratia.Ico.Inspector
{
    public class InspectorViewModelBase : ViewModelBase
    {
        private object dataObjectCopy;

        public object DataObjectCopy
        {
            get
            {
                return dataObjectCopy;
            }
            protected set
            {
                dataObjectCopy = value;
            }
        }

        public virtual void UpdateDataObjectCopy()
        {
        }

        public InspectorViewModelBase()
        {
        }
    }
}
