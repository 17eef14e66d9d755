/*
 * Accessor of the program's hidden strings. They stay hidden: each id gives back a placeholder made
 * from the id itself, so the program runs and shows the placeholders where the texts would be.
 * Get is the same accessor under the name the sync-window dialog calls.
 */
internal static class ResourceStrings
{
    public static string jp(int id)
    {
        return "jp" + id;
    }

    public static string Get(int id)
    {
        return jp(id);
    }
}
