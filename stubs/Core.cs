// Stand-in for the maker's core framework library: the delegates and event arguments the panel uses.
using System;

namespace DRAVEVIO.Robotics.Paint
{
    public delegate void Handler();
    public delegate void Handler<T>(T value);
    public delegate void Handler<T1, T2>(T1 value1, T2 value2);
    public delegate void EventHandler<TSender, TValue>(TSender sender, TValue value);

    /// <summary>
    /// Event arguments carrying one value.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        private T m_Value;

        public EventArgs(T value)
        {
            m_Value = value;
        }

        public T Value
        {
            get { return m_Value; }
        }
    }
}
