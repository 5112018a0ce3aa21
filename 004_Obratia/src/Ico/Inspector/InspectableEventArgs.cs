/*
 * An EventArgs subclass that adds no members or data of its own.
 */
using System;

namespace Obratia.Ico.Inspector
{
    public class InspectableEventArgs : EventArgs
    {
        public InspectableEventArgs()
            : base()
        {
        }
    }

}
