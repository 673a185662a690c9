/*
 * Enter=10 or Leave=20; the default value 0 names neither.
 */
namespace TaskerCore.Enumerations
{
    public enum InteractionDirection
    {
        Enter = 10,
        Leave = 20
    }
}
