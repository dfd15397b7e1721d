// Stand-in for UnityEngine.Object: names, Unity's null semantics for destroyed objects, and the
// static Destroy/Instantiate/Find entry points of the engine stand-in.
using System;

namespace UnityEngine
{
    public partial class Object
    {
        static int theNextId;
        [NonSerialized] readonly int theId = ++theNextId;
        [NonSerialized] internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name
        {
            // Still gives the name after Destroy, where Unity throws MissingReferenceException.
            get => m_Name;
            set => m_Name = value ?? "";
        }



        internal static bool IsAlive(Object o) => (object)o != null && !o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive) return xAlive == yAlive;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => IsAlive(o);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && !IsAlive(this);
        }

        public override int GetHashCode() => theId;

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }
}
