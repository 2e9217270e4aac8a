// Stand-in for the Anti-Cheat Toolkit's ObscuredBool: a bool value type that converts to and from
// bool; the value is held plainly.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredBool
    {
        private bool m_Value;

        private ObscuredBool(bool value)
        {
            m_Value = value;
        }

        public static implicit operator ObscuredBool(bool value)
        {
            return new ObscuredBool(value);
        }

        public static implicit operator bool(ObscuredBool value)
        {
            return value.m_Value;
        }

        public override string ToString()
        {
            return m_Value.ToString();
        }
    }
}
