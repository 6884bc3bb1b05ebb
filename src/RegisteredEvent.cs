/// <summary>
/// Pairs a string id with a SpecialEvent, both set by the constructor.
/// </summary>
public class RegisteredEvent
{
    public string id;
    public SpecialEvent specialEvent;

    public RegisteredEvent(string id, SpecialEvent specialEvent)
    {
        this.id = id;
        this.specialEvent = specialEvent;
    }
}
