// Stand-in for the Google Analytics v3 plugin's event hit builder: accepts the hit's fields and
// drops them, each setter returning the builder.
public class EventHitBuilder
{
    public EventHitBuilder SetEventCategory(string eventCategory)
    {
        return this;
    }

    public EventHitBuilder SetEventAction(string eventAction)
    {
        return this;
    }

    public EventHitBuilder SetEventLabel(string eventLabel)
    {
        return this;
    }

    public EventHitBuilder SetEventValue(long eventValue)
    {
        return this;
    }
}
