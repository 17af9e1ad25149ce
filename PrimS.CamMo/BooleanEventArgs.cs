using System;

namespace PrimS.CamMo
{
    public delegate void BooleanEventHandler(object sender, BooleanEventArgs e);

    /// <summary>
    /// Carries the new value of a switch to the subscribers of its change event.
    /// </summary>
    public class BooleanEventArgs : EventArgs
    {
        public BooleanEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; private set; }
    }
}
