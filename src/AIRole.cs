/// <summary>
/// Role in the AI behaviour (stored as an sbyte in behavior.role). Protectors guard and only fight
/// who attacks them or their allies; they do not hunt for targets.
/// </summary>
public enum AIRole : sbyte {
    None,
    Protector
}
