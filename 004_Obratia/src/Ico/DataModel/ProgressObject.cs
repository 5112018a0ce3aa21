namespace Obratia.Ico.DataModel
{
    /// <summary>
    /// Progress markers of the monitor's rows: the type tells the state (the views pick a
    /// template by type); the row whose progress it shows is given.
    /// </summary>
    public abstract class ProgressObject
    {
        protected ProgressObject(object owner)
        {
        }
    }

    public class ProgressObjectSuccess : ProgressObject
    {
        public ProgressObjectSuccess(object owner) : base(owner) { }
    }

    public class ProgressObjectFailed : ProgressObject
    {
        public ProgressObjectFailed(object owner) : base(owner) { }
    }

    public class ProgressObjectRunning : ProgressObject
    {
        public ProgressObjectRunning(object owner) : base(owner) { }
    }

    public class ProgressObjectNotExecuted : ProgressObject
    {
        public ProgressObjectNotExecuted(object owner) : base(owner) { }
    }

    public class ProgressObjectPending : ProgressObject
    {
        public ProgressObjectPending(object owner) : base(owner) { }
    }
}
