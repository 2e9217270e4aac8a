// Stand-in for the Google Analytics v3 plugin's timing hit builder: accepts the hit's fields and
// drops them, each setter returning the builder.
public class TimingHitBuilder
{
    public TimingHitBuilder SetTimingCategory(string timingCategory)
    {
        return this;
    }

    public TimingHitBuilder SetTimingName(string timingName)
    {
        return this;
    }

    public TimingHitBuilder SetTimingLabel(string timingLabel)
    {
        return this;
    }

    public TimingHitBuilder SetTimingInterval(long timingInterval)
    {
        return this;
    }
}
