// Stand-in for the engine's TrackedReference: a handle to something the engine owns (such as an
// AnimationState), which compares equal to null once the thing behind it is gone.
namespace UnityEngine
{
    public class TrackedReference
    {
        internal TrackedReference()
        {
        }

        /// <summary>False once the engine-side thing behind the handle is gone.</summary>
        internal virtual bool IsValid
        {
            get { return true; }
        }

        static bool IsNull(TrackedReference r)
        {
            return (object)r == null || !r.IsValid;
        }

        public static bool operator ==(TrackedReference x, TrackedReference y)
        {
            bool lXNull = IsNull(x), lYNull = IsNull(y);
            if (lXNull || lYNull)
            {
                return lXNull && lYNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(TrackedReference x, TrackedReference y)
        {
            return !(x == y);
        }

        public static implicit operator bool(TrackedReference exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object o)
        {
            TrackedReference lOther = o as TrackedReference;
            if (o != null && (object)lOther == null)
            {
                return false;
            }
            return this == lOther;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
